/*
 * Tax given as a key and a value, both held as strings.
 */
namespace SharedIxvavik.Models
{
    public class ImpuestoVM
    {
        public string Clave { get; set; }
        public string Valor { get; set; }

    }
}
