/*
 * Named parameter with a string value; both start as empty strings.
 */
using System;

namespace SharedIxvavik.Models
{
    public class Parametros
    {
        public string NombreParametro { get; set; } = String.Empty;
        public string Valor { get; set; } = String.Empty;
    }
}
