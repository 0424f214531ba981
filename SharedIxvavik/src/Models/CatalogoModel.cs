/*
 * Id and name pair; the optional constructor arguments let new CatalogoModel() hold two empty
 * strings.
 */
namespace SharedIxvavik.Models
{
    public class CatalogoModel
    {
        public string ID { get; set; }
        public string NOMBRE { get; set; }
        public CatalogoModel(string id = "", string nombre = "")
        {
            this.ID = id;
            this.NOMBRE = nombre;
        }
    }
}
