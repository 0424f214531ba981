/*
 * Dapper maps this class to the empresas table: one row per company and branch, holding API ids,
 * ERP login data and the last sync time, while the token and its expiry are kept out of JSON.
 */
using System;
using System.Text.Json.Serialization;
using Dapper;

namespace SharedIxvavik.Models
{
    [Table("empresas")]
    public class Empresa
    {
        [Key]
        public int? Id { get; set; }
        public int empresa_api_id { get; set; }
        public int sucursal_api_id { get; set; }
        public string nombre { get; set; }
        public string usuario { get; set; }
        public string password { get; set; }
        public string erp { get; set; }
        public string sucursal { get; set; }
        /// <summary>
        /// This is a field, not a property, so System.Text.Json skips it by default.
        /// </summary>
        public bool sincroniza_articulos = false;
        public DateTime? fecha_Ultima_Sincro { get; set; }
        [JsonIgnore]
        public string token { get; set; }
        [JsonIgnore]
        public DateTime? fecha_Expira { get; set; }
    }
}
