using System;
using System.Net;

namespace SharedIxvavik.Library
{
    /// <summary>
    /// Exception for failed IXVAVIK API calls. It records the operation label, a message set only
    /// at construction, the HTTP status, and the local time it was created.
    /// </summary>
    public class APIIxvavikException : Exception
    {
        public string Metodo { get; set; }
        /// <summary>
        /// This overrides the base Message, so the text given to the constructor is what the
        /// exception reports, not the base default.
        /// </summary>
        public override string Message { get; }
        public HttpStatusCode ErrorCode { get; internal set; }
        public DateTime Create_at { get; }

        public APIIxvavikException()
        {
            Metodo = string.Empty;
            Message = string.Empty;
            Create_at = DateTime.Now;
            ErrorCode = HttpStatusCode.InternalServerError;
        }

        /// <summary>
        /// With no arguments, the parameterless constructor is chosen instead, which also defaults
        /// ErrorCode to InternalServerError.
        /// </summary>
        public APIIxvavikException(HttpStatusCode errorCode = HttpStatusCode.InternalServerError) : this()
        {
            ErrorCode = errorCode;
        }

        public APIIxvavikException(string metodo, string message, HttpStatusCode errorCode = HttpStatusCode.InternalServerError)
        {
            Metodo = metodo;
            Message = message;
            ErrorCode = errorCode;
            Create_at = DateTime.Now;
        }
    }
}
