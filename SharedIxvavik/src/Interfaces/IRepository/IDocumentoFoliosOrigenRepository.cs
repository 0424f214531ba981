/*
 * Declares storage for DocumentoFoliosOrigen records: lookup by folio, add, update, and a separate
 * update for the cancelled status.
 */
using SharedIxvavik.Models;
using System.Collections.Generic;
using System.Data;

namespace SharedIxvavik.Interfaces.IRepository
{
    public interface IDocumentoFoliosOrigenRepository
    {
        /// <summary>
        /// A single folio can yield several documents, scoped to one sucursal and one empresa.
        /// </summary>
        List<DocumentoFoliosOrigen> GetByFolio(string ixvavikFolio, int sucursalId, int empresaId, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        int? Add(DocumentoFoliosOrigen documento, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        bool Update(DocumentoFoliosOrigen documento, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        bool UpdateStatusCancelado(DocumentoFoliosOrigen documento, IDbConnection dbConexion = null, IDbTransaction transaction = null);
    }
}
