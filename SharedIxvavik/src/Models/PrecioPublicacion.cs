/*
 * Dapper maps this class to the precios_articulos table. It holds an article's price in one price
 * list, the previous price, and the update and sync times. It has the same shape as
 * ExistenciaPublicacion, but is keyed by price list instead of warehouse, and hides ids and the
 * article key from JSON.
 */
using System;
using System.Text.Json.Serialization;
using Dapper;

namespace SharedIxvavik.Models
{
    [Table("precios_articulos")]
    public class PrecioPublicacion
    {
        [Key]
        [JsonIgnore]
        public int? Id { get; set; }
        [JsonIgnore]
        public int empresa_api_id { get; set; }
        [JsonIgnore]
        public int sucursal_api_id { get; set; }
        public string Clave_Lista_Precio { get; set; }
        [JsonIgnore]
        public string Clave_Articulo { get; set; }
        public decimal Precio { get; set; }
        public decimal Precio_Anterior { get; set; }
        private DateTime? _Fecha_Actualizacion;
        /// <summary>
        /// Both dates just read and write their backing fields and stay null until set.
        /// </summary>
        public DateTime? Fecha_Actualizacion
        {
            get
            {
                return _Fecha_Actualizacion;
            }
            set => _Fecha_Actualizacion = value;
        }
        private DateTime? _Fecha_Sincronizacion;
        public DateTime? Fecha_Sincronizacion
        {
            get
            {
                return _Fecha_Sincronizacion;
            }
            set => _Fecha_Sincronizacion = value;
        }

    }
}
