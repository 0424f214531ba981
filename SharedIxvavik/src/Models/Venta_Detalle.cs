/*
 * One line of a sale, linked to its order through Venta_Id. It holds the article id and key, a
 * variant key, position, quantity, unit price, discount, line total, tax, unit key, a status
 * starting as "A", and a registration time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SharedIxvavik.Models
{
    public class Venta_Detalle
    {
        public int Id { get; set; }
        public int Venta_Id { get; set; }
        public string No_Detalle { get; set; } = String.Empty;
        public int Articulo_Id { get; set; }
        public int Posicion { get; set; }
        public string Clave_Articulo { get; set; } = String.Empty;
        public string Clave_Variante { get; set; } = string.Empty;
        /// <summary>
        /// Quantity and amounts are float, while the order's Importe_Total is decimal, so summing
        /// lines into it needs an explicit cast.
        /// </summary>
        public float Cantidad { get; set; }
        public float Precio_Unitario { get; set; }
        public float Descuento_Total { get; set; }
        public float Precio_Total { get; set; }
        public float Impuesto_Total { get; set; }
        public string Clave_Unidad { get; set; } = String.Empty;
        public string Estatus { get; set; } = "A";
        public DateTime Fecha_Registro { get; set; } = DateTime.Now;
        public bool IsArtEnvio { get; set; }

        /// <summary>
        /// Stays null until loaded; Articulo_Id and Clave_Articulo are held separately and are not
        /// derived from it.
        /// </summary>
        public virtual Articulo Articulo { get; set; }

    }
}
