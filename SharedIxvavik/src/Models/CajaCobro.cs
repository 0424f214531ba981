/*
 * Plain record whose Clave and Nombre start empty and Estatus "A".
 */
namespace SharedIxvavik.Models
{
    public class CajaCobro
    {
        public string Clave { get; set; } = string.Empty;
        public string Nombre { get; set; } = string.Empty;
        public string Estatus { get; set; } = "A";
    }
}
