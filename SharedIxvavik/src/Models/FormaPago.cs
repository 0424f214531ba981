/*
 * Payment method with a SAT key, its own key, a name, and a status that starts as "A".
 */
using System;

namespace SharedIxvavik.Models
{
    public class FormaPago
    {
        public string ClaveSAT { get; set; } = String.Empty;
        public string Clave { get; set; } = String.Empty;
        public string Nombre { get; set; } = String.Empty;
        public string Estatus { get; set; } = "A";

    }
}
