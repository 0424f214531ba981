/*
 * Dapper maps this class to the ventas table as a reduced order header: API company and branch
 * ids, order number, folio, status, dates, total and discount, with optional links to ERP folios.
 */
using System;
using System.Collections.Generic;
using Dapper;

namespace SharedIxvavik.Models
{
    [Table("ventas")]
    public class VentaSimple
    {
        [Key]
        public int? Id { get; set; }
        public int empresa_api_id { get; set; }
        public int sucursal_api_id { get; set; }
        public string No_Orden { get; set; } = String.Empty;
        public string Folio { get; set; } = String.Empty;
        public string Estatus { get; set; } = "A";
        public DateTime Fecha_Registro { get; set; } = DateTime.Now;
        public DateTime Fecha_Orden { get; set; } = DateTime.Now;
        public DateTime Fecha_Actualizacion { get; set; } = DateTime.Now;
        public decimal Importe_Total { get; set; }
        /// <summary>
        /// Importe_Total is decimal while Descuento_Importe is float, so using them together needs
        /// an explicit cast.
        /// </summary>
        public float Descuento_Importe { get; set; }
        public virtual List<DocumentoFoliosOrigen> Documento_FoliosOrigen { get; set; }
        /// <summary>
        /// NotMapped, so this is not a column of ventas, Dapper leaves it out of writes, and it is
        /// only filled in memory.
        /// </summary>
        [NotMapped]
        public string Folio_ERP { get; set; }
    }
}
