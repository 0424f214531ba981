/*
 * Holds the credential body sent to the Ixvavik API, plus the token reply: the token, user name,
 * user, company and branch ids, role, and creation and expiry times.
 */
using System;

namespace SharedIxvavik.Models
{
    /// <summary>
    /// Credential body for the Ixvavik API.
    /// </summary>
    public class UserIxvavikAPI
    {
        public String usuario { get; set; }
        public String clave { get; set; }
        /// <summary>
        /// Starts both values as empty strings rather than null.
        /// </summary>
        public UserIxvavikAPI()
        {
            usuario = String.Empty;
            clave = string.Empty;
        }
        /// <summary>
        /// Stores the arguments as given, so a null passed in stays null.
        /// </summary>
        public UserIxvavikAPI(string usuario, string clave)
        {
            this.usuario = usuario;
            this.clave = clave;
        }
    }

    public class TokenIxvavikAPI
    {
        public string token { get; set; }
        public string userName { get; set; }
        public int usuario_Id { get; set; }
        public int empresa_Id { get; set; }
        public int sucursal_Id { get; set; }
        public string rol { get; set; }
        public DateTime fecha_Creacion { get; set; }
        public DateTime fecha_Expira { get; set; }
    }
}
