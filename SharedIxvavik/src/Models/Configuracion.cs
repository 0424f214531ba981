using System;
using Dapper;

namespace SharedIxvavik.Models
{
    /// <summary>
    /// Maps to configuraciones with key Id; each row is a name/value pair for one company and
    /// branch.
    /// </summary>
    [Table("configuraciones")]
    public class Configuracion
    {
        [Key]
        public int? Id { get; set; }
        public int empresa_api_id { get; set; }
        public int sucursal_api_id { get; set; }
        public string nombre { get; set; }
        public string valor { get; set; }
    }

    /// <summary>
    /// Also maps to configuraciones but has no Key attribute, and its company column is empresa_id
    /// rather than empresa_api_id.
    /// </summary>
    [Table("configuraciones")]
    public class Config
    {
        public int? Id { get; set; }
        public int empresa_id { get; set; }
        public string nombre { get; set; }
        public string valor { get; set; }
        public int sucursal_api_id { get; set; }

        /// <summary>
        /// fecha is kept in memory only.
        /// </summary>
        [Dapper.NotMapped]
        public DateTime? fecha { get; set; }
    }
}
