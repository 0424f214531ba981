/*
 * Lighter item shape over the same articulos table, holding stock, price and two Diferencia_ flags
 * as plain properties. Unlike Articulo, its company and branch ids sit under Empresa_Id and
 * Sucursal_Id with no NotMapped mark, and only Costo_Unidad is left out of the mapping. Nothing
 * here is hidden from JSON, so prices per listing are serialized too.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json.Serialization;
using Dapper;

namespace SharedIxvavik.Models
{
    [Table("articulos")]
    public class ArticuloSimple
    {
        [Key]
        public int? Id { get; set; }
        public int? Empresa_Id { get; set; }
        public int Sucursal_Id { get; set; }
        public string Sku { get; set; }
        public string Nombre { get; set; }
        public float Existencias { get; set; }
        public float Precio { get; set; }
        public string Clave { get; set; } = string.Empty;
        [Dapper.NotMapped]
        public float Costo_Unidad { get; set; }
        public bool Diferencia_Existencia { get; set; }
        public bool Diferencia_Precio { get; set; }

        public int idArticuloMeli { get; set; }
        public System.DateTime Fecha_Registro { get; set; }
        public System.DateTime Fecha_Actualizacion { get; set; }
        public DateTime? Fecha_Sincronizacion { get; set; }
        public virtual List<ExistenciaPublicacion> ExistenciaPublicaciones { get; set; }
        public virtual List<PrecioPublicacion> PreciosPublicacion { get; set; }
        public HttpStatusCode STATUS_CONNECTION { get; set; } = HttpStatusCode.OK;
    }
}
