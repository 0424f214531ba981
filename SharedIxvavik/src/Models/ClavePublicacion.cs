/*
 * Pair of strings, NombreClave and Clave, both starting empty, not null.
 */
namespace SharedIxvavik.Models
{
    public class ClavePublicacion
    {
        public string NombreClave { get; set; } = string.Empty;
        public string Clave { get; set; } = string.Empty;
    }
}
