/*
 * Holds one shipment: tracking guide, delivery status and sub-status, send and delivery dates,
 * carrier, destination address, message and amount. It has no Dapper table or key attributes.
 */
using System;
using System.Text.Json.Serialization;
using Dapper;

namespace SharedIxvavik.Models
{
    public class Envio
    {
        public int? Id { get; set; }
        public string Codigo { get; set; }
        public string Num_Guia { get; set; }
        public string Tipo_Envio { get; set; }
        public int Envio_a_Domicilio { get; set; }
        public string Status_Entrega { get; set; }
        public string Sub_Status { get; set; }
        public DateTime Fecha_Envio { get; set; }
        /// <summary>
        /// This date is non-nullable, so if it is never set it stays DateTime.MinValue.
        /// </summary>
        public DateTime Fecha_Entrega { get; set; }
        public string Empresa_Envio { get; set; }
        public string Pais { get; set; }
        public string Ciudad { get; set; }
        public string Estado { get; set; }
        public string Municipio { get; set; }
        public string Colonia { get; set; }
        public string Calle { get; set; }
        public string Numero { get; set; }
        public string Referencia { get; set; }
        public string Msg_Paquete_Enviado { get; set; }
        public float Importe { get; set; }
        public string Codigo_Postal { get; set; }
        /// <summary>
        /// This date is nullable but takes the local time when the object is built; a mapper or
        /// deserializer can still overwrite it, even with null.
        /// </summary>
        public DateTime? Fecha_Registro { get; set; } = DateTime.Now;
    }
}
