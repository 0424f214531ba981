/*
 * Connection settings, the shape VentaRepository hands to DBContext.GetInstance().GetConnection,
 * with every string starting empty and PUERTO at 0. Switches such as SSLMODE and
 * ALLOWPUBLICKEYRETRIEVAL are strings, not bools. UpdateBD only wraps one query string.
 */
using System.ComponentModel.DataAnnotations;

namespace SharedIxvavik.Models
{
    public class DBConfig
    {
        public int PUERTO { get; set; }
        public string HOST { get; set; } = string.Empty;
        public string RUTABD { get; set; } = string.Empty;
        public string DATABASENAME { get; set; } = string.Empty;
        public string USUARIO { get; set; } = string.Empty;
        public string CLAVE { get; set; } = string.Empty;
        public string SSLMODE { get; set; } = string.Empty;
        public string ALLOWPUBLICKEYRETRIEVAL { get; set; } = string.Empty;
        public string MANEJADORBD { get; set; } = string.Empty;
        public string CADENACONEXION { get; set; } = string.Empty;
        public string RECUERDARME { get; set; } = string.Empty;
        public string EMAIL { get; set; } = string.Empty;
    }
    public class UpdateBD
    {
        public string Query { get; set; }
    }
}
