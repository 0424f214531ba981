/*
 * Price list with a key, a name, company and branch ids, and a flag marking the main list.
 */
using System.Text.Json.Serialization;
using Dapper;

namespace SharedIxvavik.Models
{
    public class Lista_Precio
    {
        public string Clave { get; set; }
        public string Nombre { get; set; }
        public int Empresa_Id { get; set; }
        public int Sucursal_Id { get; set; }
        public bool Es_Principal { get; set; }

    }
}
