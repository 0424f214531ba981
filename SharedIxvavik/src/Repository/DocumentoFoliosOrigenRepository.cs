using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using FirebirdSql.Data.FirebirdClient;
using Dapper;
using SharedIxvavik.Models;
using SharedIxvavik.Interfaces.IRepository;
using SharedIxvavik.Library;
using Serilog;

namespace SharedIxvavik.Repository
{
    /// <summary>
    /// Repository for the links between platform folios and ERP folios in documentos_foliosorigen,
    /// scoped by empresa_api_id and sucursal_api_id.
    /// </summary>
    public class DocumentoFoliosOrigenRepository : IDocumentoFoliosOrigenRepository
    {
        public IDbConnection _DbConexion { get; set; }

        /// <summary>
        /// The connection comes from the shared DBContext for this configuration. Repo.SetDialect
        /// is a global setting and is reapplied on every construction.
        /// </summary>
        public DocumentoFoliosOrigenRepository(DBConfig cfgBD)
        {
            _DbConexion = DBContext.GetInstance().GetConnection(cfgBD);
            Repo.SetDialect(Repo.Dialect.Firebird);
        }

        /// <summary>
        /// Uses a connection the caller already holds, for example one that has an open
        /// transaction.
        /// </summary>
        public DocumentoFoliosOrigenRepository(IDbConnection dbConnection)
        {
            _DbConexion = dbConnection;
            Repo.SetDialect(Repo.Dialect.Firebird);
        }


        /// <summary>
        /// Obtiene el documento de folios por sus campso en comun
        /// </summary>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns>DocumentoFoliosOrigen en cuestion</returns>
        private DocumentoFoliosOrigen GetByDocumento(DocumentoFoliosOrigen documento, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // A record is identified by its platform folio within one company and branch.
                var documentos = GetByFolio(documento.Ixvavik_Folio, documento.sucursal_api_id, documento.empresa_api_id, dbConexion, transaction);
                // An empty Erp_Folio matches the first row with the same platform folio. Otherwise
                // the ERP folio must be equal, so one platform folio can hold several ERP folios.
                return documentos != null ? documentos.Where(x => string.IsNullOrEmpty(documento.Erp_Folio) || x.Erp_Folio == documento.Erp_Folio).FirstOrDefault() : null;
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, so callers never take a failed lookup for "not found".
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Returns an empty list when nothing matches; a failed query is logged and rethrown.
        /// </summary>
        public List<DocumentoFoliosOrigen> GetByFolio(string ixvavikFolio, int sucursalId, int empresaId, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                string query = string.Format("SELECT * FROM documentos_foliosorigen WHERE empresa_api_id = {0} and sucursal_api_id = {1} and IXVAVIK_FOLIO = @ixvavikFolio", empresaId, sucursalId);

                // An explicitly passed connection takes precedence over the repository's own. The
                // transaction must belong to whichever connection is used.
                return (dbConexion ?? _DbConexion).Query<DocumentoFoliosOrigen>(query, new { ixvavikFolio }, transaction: transaction).ToList();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Agrega un documento de folios a la base de datos
        /// </summary>
        /// <param name="DocumentoFoliosOrigen"> DocumentoFoliosOrigen a agregar </param>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns> id del nuevo DocumentoFoliosOrigen </returns>
        public int? Add(DocumentoFoliosOrigen documento, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // Add works as an upsert: it inserts when no matching record exists and otherwise
                // updates the existing row.
                DocumentoFoliosOrigen documentoEncontrado = GetByDocumento(documento, dbConexion, transaction);
                if (documentoEncontrado == null) // Si es nuevo agregarlo, de lo contrario actualizarlo
                    return (dbConexion ?? _DbConexion).Insert(documento, transaction);
                else
                {
                    // Copying the stored Id is what makes Update target the existing row instead
                    // of resolving it again.
                    documento.Id = documentoEncontrado.Id; // setear el id de la empresa para que actualice
                    // Returns null when the update touched zero rows, so a null result does not
                    // always mean an error.
                    return Update(documento, dbConexion, transaction) ? documento.Id : null;
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                // Like the read methods, write failures are rethrown so a caller's transaction
                // can roll back.
                throw;
            }
        }

        /// <summary>
        /// Actualiza un documento de folios en la base de datos
        /// </summary>
        /// <param name="DocumentoFoliosOrigen"> DocumentoFoliosOrigen a actualizar </param>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns></returns>
        public bool Update(DocumentoFoliosOrigen documento, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // An Id of null or 0 means the row is not yet resolved. It is then looked up by
                // folio, and the method throws if no row exists.
                if (documento.Id == null || documento.Id == 0) // buscar el id de la empresa si no lo tienen y no existe arrojar error
                {
                    DocumentoFoliosOrigen documentoEncontrado = GetByDocumento(documento, dbConexion, transaction);
                    if (documentoEncontrado == null)
                        throw new Exception("No se encontro ninguna documeto folio de la venta " + documento.Ixvavik_Folio);

                    documento.Id = documentoEncontrado.Id;
                }

                // Writes every mapped column of the entity, not only the changed ones.
                return (dbConexion ?? _DbConexion).Update(documento, transaction) > 0;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Changes only the CANCELADO column and leaves the rest of the record untouched. The Id is
        /// resolved the same way as in Update.
        /// </summary>
        public bool UpdateStatusCancelado(DocumentoFoliosOrigen documento, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                if (documento.Id == null || documento.Id == 0) // buscar el id de la empresa si no lo tienen y no existe arrojar error
                {
                    DocumentoFoliosOrigen documentoEncontrado = GetByDocumento(documento, dbConexion, transaction);
                    if (documentoEncontrado == null)
                        throw new Exception("No se encontro ninguna documeto folio de la venta " + documento.Ixvavik_Folio);

                    documento.Id = documentoEncontrado.Id;
                }

                // Returns false when no row has the resolved Id.
                return (dbConexion ?? _DbConexion).Execute($"UPDATE DOCUMENTOS_FOLIOSORIGEN SET CANCELADO = {documento.Cancelado} WHERE id = {documento.Id}", null, transaction) > 0;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }
    }

}
