/*
 * Variant row holding int Articulo_Id and Articulop_Id; Existencias and Precio start at 0, Clave
 * and Nombre empty, Estatus "A", and Sku, No_Identificacion, Clave_Prod_Serv and Clave_Unidad
 * null.
 */
namespace SharedIxvavik.Models
{
    public class Articulo_Variante
    {
        public int Id { get; set; }
        public int Articulo_Id { get; set; }
        public int Articulop_Id { get; set; }
        public float Existencias { get; set; } = 0;
        public string Sku { get; set; }
        public string Clave { get; set; } = string.Empty;
        public float Precio { get; set; } = 0;
        public string Nombre { get; set; } = string.Empty;
        public string Estatus { get; set; } = "A";
        public string No_Identificacion { get; set; }
        public string Clave_Prod_Serv { get; set; } = null;
        public string Clave_Unidad { get; set; } = null;
    }
}
