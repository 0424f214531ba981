/*
 * Matches a validation error body: type, title, trace id, status, and an errors dictionary mapping
 * each field to its messages.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json.Serialization;

namespace SharedIxvavik.Models
{
    public class ErrorResponseValid
    {
        public string type { get; set; } = String.Empty;
        public string title { get; set; } = String.Empty;
        public string traceId { get; set; } = String.Empty;
        public HttpStatusCode status { get; set; }
        public Dictionary<string, List<string>> errors { get; set; }

        /// <summary>
        /// For {"Nombre": ["a", "b"]} this returns "[Nombre - a,  b]\n", one bracketed line per
        /// key. A null errors dictionary makes the foreach throw.
        /// </summary>
        public string GetErrors()
        {
            string strMensajes = "";
            foreach (KeyValuePair<string, List<string>> entry in errors)
            {
                strMensajes += "[" + entry.Key + " - " + string.Join(",  ", entry.Value) + "]\n";
            }
            return strMensajes;
        }
    }


}
