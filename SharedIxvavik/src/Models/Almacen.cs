/*
 * Plain record with Empresa_Id, Sucursal_Id, Clave, Nombre and an Estatus that starts as "A".
 */
namespace SharedIxvavik.Models
{
    public class Almacen
    {
        public int Empresa_Id { get; set; }
        public int Sucursal_Id { get; set; }
        public string Clave { get; set; }
        public string Nombre { get; set; }
        public string Estatus { get; set; } = "A";
    }
}
