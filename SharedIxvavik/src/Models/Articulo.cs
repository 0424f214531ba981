/*
 * Item record mapped by Dapper to the articulos table, with Id as the nullable key. Properties
 * marked Dapper.NotMapped, most of them, are not columns and live only on the object; the unmarked
 * ones, such as Sku, Nombre, Clave, idArticuloMeli and the three dates, are columns. Company and
 * branch ids appear twice: empresa_api_id and sucursal_api_id are columns hidden from JSON, while
 * Empresa_Id and Sucursal_Id go to JSON but not to the table.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json.Serialization;
using Dapper;

namespace SharedIxvavik.Models
{
    [Table("articulos")]
    public class Articulo
    {
        [Key]
        public int? Id { get; set; }
        [JsonIgnore]
        public int empresa_api_id { get; set; }
        [JsonIgnore]
        public int sucursal_api_id { get; set; }
        [Dapper.NotMapped]
        public int? Empresa_Id { get; set; }
        [Dapper.NotMapped]
        public int Sucursal_Id { get; set; }
        
        [Dapper.NotMapped]
        public string Clave_Unidad { get; set; }
        [Dapper.NotMapped]
        public float Precio_Base { get; set; }
        /// <summary>
        /// A string here, while Articulo_Variante keeps an int of the same name.
        /// </summary>
        [Dapper.NotMapped]
        public string Articulop_Id { get; set; }
        public string Sku { get; set; }
        public string Nombre { get; set; }
        
        [Dapper.NotMapped]
        public string Url { get; set; }
        [Dapper.NotMapped]
        public float Costo_Envio { get; set; }
        [Dapper.NotMapped]
        public float Costo_Comision { get; set; }
        [Dapper.NotMapped]
        public float Costo_Unidad { get; set; }

        [Dapper.NotMapped]
        public string Clave_Prod_Serv { get; set; } = string.Empty;
        [Dapper.NotMapped]
        public string No_Identificacion { get; set; } = string.Empty;
        [Dapper.NotMapped]
        public string Descripcion { get; set; } = string.Empty;
        [Dapper.NotMapped]
        public string Estatus { get; set; } = "A";
        [Dapper.NotMapped]
        public string Metodo_Envio { get; set; }
        public string Clave { get; set; } = string.Empty;
        [Dapper.NotMapped]
        public string Tipo_Publicacion { get; set; }
        /// <summary>
        /// Es_Paquete, Tiene_Variante, Envio_Gratis, Es_Full, ActStockAut, Producto_Fisico and
        /// Vendido_Individual are string flags that start as "N", not bools.
        /// </summary>
        [Dapper.NotMapped]
        public string Es_Paquete { get; set; } = "N";
        [Dapper.NotMapped]
        public string Tiene_Variante { get; set; } = "N";
        [Dapper.NotMapped]
        public float Existencias { get; set; } = 0;
        [Dapper.NotMapped]
        public string Clave_Variante { get; set; }
        [Dapper.NotMapped]
        public string Clave_Categoria { get; set; }
        [Dapper.NotMapped]
        public string Envio_Gratis { get; set; } = "N";
        [Dapper.NotMapped]
        public string Es_Full { get; set; } = "N";
        [Dapper.NotMapped]
        public string ActStockAut { get; set; } = "N";

        public System.DateTime Fecha_Registro { get; set; }
        public System.DateTime Fecha_Actualizacion { get; set; }
        /// <summary>
        /// Only this date is nullable; the other two hold DateTime.MinValue when never set.
        /// </summary>
        public DateTime? Fecha_Sincronizacion { get; set; }

        [Dapper.NotMapped]
        public string Producto_Fisico { get; set; } = "N";
        [Dapper.NotMapped]
        public string Vendido_Individual { get; set; } = "N";
        public int idArticuloMeli { get; set; }
        /// <summary>
        /// None of the lists has an initializer, so each starts null.
        /// </summary>
        public virtual List<Articulo_Variante> Articulo_Variantes { get; set; }
        public virtual List<ExistenciaPublicacion> ExistenciaPublicaciones { get; set; }
        /// <summary>
        /// Prices per listing stay out of JSON, while stock per listing and the keys are
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public virtual List<PrecioPublicacion> PreciosPublicacion { get; set; }
        public virtual List<ClavePublicacion> ClavesArticulo { get; set; }

        public HttpStatusCode STATUS_CONNECTION { get; set; } = HttpStatusCode.OK;
    }
}
