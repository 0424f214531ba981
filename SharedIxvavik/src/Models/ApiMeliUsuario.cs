/*
 * Three plain shapes: a user, its company and its role, with the user reaching the other two
 * through the virtual Empresa and Rol properties. Initializers supply the defaults, so most
 * strings start empty, though some, such as the user's Nombre, Pwd and Correo and the company's
 * Base_Datos, start null.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using System;

namespace SharedIxvavik.Models
{
    public class ApiMeliUsuario
    {
        /// <summary>
        /// Nullable, so a user may carry no company id at all.
        /// </summary>
        public int? Empresa_Id { get; set; }
        public string Nombre { get; set; }
        public string Pwd { get; set; }
        public string imagen_perfil { get; set; } = "";
        public string Correo { get; set; }
        public bool Activacion_Correo { get; set; } = false;
        /// <summary>
        /// DateTime.Now is read as each object is built, giving the local creation time until
        /// something sets it.
        /// </summary>
        public DateTime Fecha_Registro { get; set; } = DateTime.Now;
        public string Telefono { get; set; }
        public string Num_Whatsapp { get; set; }
        public string Estatus { get; set; } = "A";
        public int? Cliente_Id { get; set; }
        public virtual ApiMeliEmpresa Empresa { get; set; }
        public virtual ApiMeliRol Rol { get; set; }
    }

    public class ApiMeliEmpresa
    {
        /// <summary>
        /// Nullable with no initializer, unlike the user and role dates, so a new company starts
        /// with no registration date.
        /// </summary>
        public DateTime? Fecha_Registro { get; set; }
        public int Tamanio_Empresa { get; set; }
        public string Ruta_Cert { get; set; } = string.Empty;
        public string Ruta_Key { get; set; } = string.Empty;
        public string Clave { get; set; } = string.Empty;
        public string Ruta_Cert_Fiel { get; set; } = string.Empty;
        public string Ruta_Key_Fiel { get; set; } = string.Empty;
        public string Clave_Fiel { get; set; } = string.Empty;
        public string Rfc { get; set; } = string.Empty;
        public string Nombre { get; set; } = string.Empty;
        public string Regimen_Fiscal { get; set; } = string.Empty;
        public string Estatus { get; set; } = "A";
        public string Url_Personalizada { get; set; } = string.Empty;
        public string Mensaje_Post_Venta { get; set; } = string.Empty;
        public string Tipo_Persona { get; set; } = string.Empty;
        public string Nombre_Fiscal { get; set; } = string.Empty;
        public string Nombre_Comercial { get; set; } = string.Empty;
        public string Giro_Ocupacion { get; set; } = string.Empty;
        public string Base_Datos { get; set; }
        public bool Facturacion_Mes { get; set; } = true;
        /// <summary>
        /// Starts at 0 rather than null even though null is allowed, while Facturacion_Mes above
        /// starts true.
        /// </summary>
        public int? Facturacion_Dias { get; set; } = 0;
    }

    public class ApiMeliRol
    {
        public int Id { get; set; }
        public string Tipo_Rol { get; set; }
        public string Nombre { get; set; } = string.Empty;
        public DateTime Fecha_Registro { get; set; } = DateTime.Now;
        /// <summary>
        /// A bool here, while the user and company keep a string status starting as "A".
        /// </summary>
        public bool Estatus { get; set; }
    }
}
