/*
 * Exception that carries a list of messages and an HTTP status for error responses. Messages is
 * never null after construction.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace SharedIxvavik.Library
{
    public class HttpException : Exception
    {
        public List<string> Messages { get; internal set; }
        public HttpStatusCode ErrorCode { get; internal set; }

        /// <summary>
        /// Both this constructor and the list-only one leave ErrorCode at its default value of 0,
        /// not InternalServerError.
        /// </summary>
        public HttpException()
        {
            Messages = new List<string>();
        }

        public HttpException(HttpStatusCode errorCode = HttpStatusCode.InternalServerError) : this()
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// A call with only a list binds here rather than to the overload below that has a
        /// defaulted status.
        /// </summary>
        public HttpException(List<string> messages)
        {
            Messages = messages ?? new List<string>();
        }

        public HttpException(List<string> messages, HttpStatusCode errorCode = HttpStatusCode.InternalServerError)
        {
            Messages = messages ?? new List<string>();
            ErrorCode = errorCode;
        }

        public HttpException(string message, HttpStatusCode errorCode = HttpStatusCode.InternalServerError)
        {
            Messages = new List<string>
            {
                message
            } ?? new List<string>();
            ErrorCode = errorCode;
        }
    }
}
