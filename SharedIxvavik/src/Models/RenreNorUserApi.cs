/*
 * The parameterless constructor leaves both values as empty strings; the other stores whatever is
 * passed, null included.
 */
using System;

namespace SharedIxvavik.Models
{
    /// <summary>
    /// Same shape as UserIxvavikAPI.
    /// </summary>
    public class RenreNorUserApi
    {

    public String usuario { get; set; }
    public String clave { get; set; }
        public RenreNorUserApi()
        {
            usuario = String.Empty;
            clave = string.Empty;
        }

        public RenreNorUserApi(string usuario, string clave)
    {
        this.usuario = usuario;
        this.clave = clave;
    }
    }
}
