/*
 * Dapper maps this class to the existencias_articulo table. It holds an article's stock in one
 * warehouse, the previous quantity, and the update and sync times. The row id, the API company and
 * branch ids, and the article key are left out of JSON.
 */
using System;
using System.Text.Json.Serialization;
using Dapper;

namespace SharedIxvavik.Models
{
    [Table("existencias_articulo")]
    public class ExistenciaPublicacion
    {
        [Key]
        [JsonIgnore]
        public int? Id { get; set; }
        [JsonIgnore]
        public int empresa_api_id { get; set; }
        [JsonIgnore]
        public int sucursal_api_id { get; set; }
        /// <summary>
        /// Marked both NotMapped and JsonIgnore, so it is neither stored nor serialized and exists
        /// only in memory, unlike Clave_Almacen.
        /// </summary>
        [JsonIgnore]
        [NotMapped]
        public string _Clave_Almacen { get; set; }
        public string Clave_Almacen { get; set; }
        [JsonIgnore]
        public string Clave_Articulo { get; set; }
        public decimal Existencia { get; set; }
        public decimal Exist_Anterior { get; set; }
        private DateTime? _Fecha_Actualizacion;
        /// <summary>
        /// Both dates just read and write their backing fields with no conversion, and stay null
        /// until set.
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
