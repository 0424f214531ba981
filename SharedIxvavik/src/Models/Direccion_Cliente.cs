/*
 * Customer address, linked by Cliente_Id with Cliente as the way back. No_Direccion and Estatus
 * start empty, Estatus not "A" as in Cliente; the parts from Cp to Pais start null, and
 * Fecha_Registro takes the local time at creation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SharedIxvavik.Models
{
    public class Direccion_Cliente
    {
        public int Id { get; set; }
        public int Cliente_Id { get; set; }
        public string No_Direccion { get; set; } = string.Empty;
        public string Estatus { get; set; } = string.Empty;
        public string Cp { get; set; }
        public string Calle { get; set; }
        public string No_Exterior { get; set; }
        public string No_Interior { get; set; }
        public string Colonia { get; set; }
        public string Poblacion { get; set; }
        public string Ciudad { get; set; }
        public string Estado { get; set; }
        public string Pais { get; set; }
        public DateTime Fecha_Registro { get; set; } = DateTime.Now;
        public virtual Cliente Cliente { get; set; }
    }
}
