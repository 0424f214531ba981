/*
 * Tax type checked through data annotations: percentage, a description of at most four characters,
 * a key of at most three, a name and a factor type, plus a registration time set at construction.
 */
using System;
using System.ComponentModel.DataAnnotations;


namespace SharedIxvavik.Models
{
    public class Tipo_Impuesto
    {
        public int Id { get; set; }
        /// <summary>
        /// Porcentaje is a non-nullable float, so it always holds a value (0 if none is given) and
        /// [Required] is met whenever the object exists.
        /// </summary>
        [Required(ErrorMessage = "El porcentaje es requerido en tipo de impuestos")]
        public float Porcentaje { get; set; }
        [StringLength(4, ErrorMessage = "Solo acepta cuatro caracteres")]
        [Required(ErrorMessage = "La descripcion es requerida en tipo de impuestos")]
        public string Descripcion { get; set; } = String.Empty;
        /// <summary>
        /// [Required] rejects empty strings by default, so the String.Empty defaults fail
        /// validation until real values are assigned.
        /// </summary>
        [Required(ErrorMessage = "La clave es requerida en tipo de impuestos")]
        [StringLength(3, ErrorMessage = "Solo acepta tres caracteres")]
        public string Clave { get; set; } = String.Empty;
        [Required(ErrorMessage = "El nombre es requerideo en tipo de impuestos")]
        public string Nombre { get; set; } = String.Empty;

        [Required(ErrorMessage = "El tipo de factor es requerida en tipo de impuestos")]

        public string Tipo_Factor { get; set; } = String.Empty;
        public DateTime Fecha_Registro { get; set; } = DateTime.Now;

    }
}
