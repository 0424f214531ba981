/*
 * Login credentials; data annotation validation rejects a missing user or key with Spanish
 * messages.
 */
using System.ComponentModel.DataAnnotations;

namespace SharedIxvavik.Models
{
    public class Login
    {
        [Required(ErrorMessage = "El usuario es obligatorio")]
        public string USUARIO { get; set; }

        [Required(ErrorMessage = "La clave es obligatoria")]
        public string CLAVE { get; set; }
    }
}
