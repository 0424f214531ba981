using System;
using System.Text.Json.Serialization;
using Dapper;

namespace SharedIxvavik.Models
{
    /// <summary>
    /// Dapper maps this class to the documentos_foliosorigen table; each row pairs a Ixvavik
    /// document id and folio with its ERP id and folio.
    /// </summary>
    [Table("documentos_foliosorigen")]
  public class DocumentoFoliosOrigen
    {
        /// <summary>
        /// Stays null until the row is inserted.
        /// </summary>
        [Key]
        public int? Id { get; set; }

        /// <summary>
        /// The company and branch keys are kept out of JSON in both directions, so callers must set
        /// them in code.
        /// </summary>
        [JsonIgnore]
        public int empresa_api_id { get; set; }
        [JsonIgnore]
        public int sucursal_api_id { get; set; }
        public int Ixvavik_Id { get; set; }        
        public string Ixvavik_Folio { get; set; } = String.Empty;
        public string Erp_Id { get; set; }
        public string Erp_Folio { get; set; } = String.Empty;
        public string Documento { get; set; } = String.Empty;
        /// <summary>
        /// Defaults are taken from the local clock when the object is constructed, not when the row
        /// is saved.
        /// </summary>
        public DateTime Fecha_Registro { get; set; } = DateTime.Now;
        public bool Cancelado { get; set; }
        [JsonIgnore]
        public DateTime FECHA_ACTUALIZACION { get; set; } = DateTime.Now;
        public int Articulo_Id { get; set; }
  }
}
