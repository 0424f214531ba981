/*
 * Error payload with the application name, a type, an HTTP status code and a message list;
 * MENSAJES stays null until assigned.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace SharedIxvavik.Models
{
    public class ErrorResponse
    {
        public string APLICATIVO { get; set; } = String.Empty;
        public List<string> MENSAJES { get; set; }
        public HttpStatusCode CODIGO { get; set; }
        public string TIPO { get; set; } = String.Empty;
    }
}
