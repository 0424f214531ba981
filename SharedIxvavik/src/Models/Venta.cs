/*
 * A full sales order: header fields such as order number, folio, company, branch, currency,
 * status, payment and shipping keys, and totals, with its detail lines, shipping address,
 * shipments, customer, e-commerce payments and ERP folio links attached. Unlike VentaSimple it has
 * no Dapper table or key attributes. Status starts as "A", and every date starts at construction
 * time.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dapper;


namespace SharedIxvavik.Models
{
    public class Venta
    {
        public int? Id { get; set; }
        public string No_Orden { get; set; } = String.Empty;
        public string Folio { get; set; } = String.Empty;
        public int Empresa_Id { get; set; }
        public int Sucursal_Id { get; set; }
        public int Direccion_Id { get; set; }
        public string Moneda { get; set; } = String.Empty;
        public string Estatus { get; set; } = "A";
        public int? Almacen_Id { get; set; }
        public string Descripcion { get; set; } = String.Empty;
        public string Metodo_Pago { get; set; } = String.Empty;
        public string Clave_Envio { get; set; } = String.Empty;
        public string Forma_De_Pago { get; set; } = String.Empty;
        /// <summary>
        /// Discount and tax totals are float while Importe_Total is decimal; C# has no implicit
        /// conversion between the two, so combining them needs an explicit cast.
        /// </summary>
        public float Descuento_Importe { get; set; }
        public decimal Importe_Total { get; set; }
        public float Importe_Total_Impuestos { get; set; }
        public DateTime Fecha_Registro { get; set; } = DateTime.Now;
        public DateTime Fecha_Orden { get; set; } = DateTime.Now;
        public DateTime Fecha_Orden_Actualizacion { get; set; } = DateTime.Now;
        public string Almacen_Marketplace { get; set; }
        /// <summary>
        /// Ignored by JSON, so a deserialized order keeps the local time from construction here.
        /// </summary>
        [JsonIgnore]
        public DateTime Fecha_Pago { get; set; } = DateTime.Now;
        /// <summary>
        /// These navigation properties stay null until filled; nothing here creates empty lists.
        /// </summary>
        public virtual List<Venta_Detalle> Venta_Detalles { get; set; }
        public virtual Direccion_Cliente Direccion_Cliente { get; set; }
        public List<Envio> Envios { get; set; }
        public virtual Cliente Cliente { get; set; }
        public virtual List<Pago_Ecommerce> Pago_Ecommerce { get; set; }
        public virtual List<DocumentoFoliosOrigen> Documento_FoliosOrigen { get; set; }
    }
}
