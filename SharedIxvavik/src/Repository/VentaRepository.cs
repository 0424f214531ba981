/*
 * Stores orders in the VENTAS table and keeps each order's folio links through a second
 * repository. Add looks the order up by number within its company and branch, then inserts it or
 * passes it to Update; both cut the status to its first letter, round amounts to two decimals and
 * add every folio link. Reads widen the status to a full word and load the links, joining their
 * Erp_Folio values into Folio_ERP. Each method uses the connection it is given or the
 * constructor's one; writes and single-row reads log and rethrow, lists and the count log and
 * return null or 0.
 */
using Dapper;
using System;
using System.Linq;
using System.Collections.Generic;
using SharedIxvavik.Models;
using SharedIxvavik.Interfaces.IRepository;
using SharedIxvavik.Library;
using System.Data;
using Serilog;

namespace SharedIxvavik.Repository
{
    public class VentaRepository : IVentaRepository
    {
        /// <summary>
        /// Never null after construction, because a default one is built when none is passed.
        /// </summary>
        private readonly IDocumentoFoliosOrigenRepository iDocumentoFoliosOrigenRepository;
        /// <summary>
        /// Fallback for any call whose dbConexion argument is null.
        /// </summary>
        public IDbConnection _DbConexion { get; set; }

        public VentaRepository(DBConfig cfgBD, IDocumentoFoliosOrigenRepository _IDocumentoFoliosOrigenRepository = null)
        {
            this._DbConexion = DBContext.GetInstance().GetConnection(cfgBD);
            // Called on the Repo type itself, so the dialect is set on Repo, not on this object,
            // ahead of the Repo.Insert and Repo.Update calls.
            Repo.SetDialect(Repo.Dialect.Firebird);
            this.iDocumentoFoliosOrigenRepository = _IDocumentoFoliosOrigenRepository ?? new DocumentoFoliosOrigenRepository(cfgBD);
        }

        public VentaRepository(IDbConnection dbConnection, IDocumentoFoliosOrigenRepository _IDocumentoFoliosOrigenRepository = null)
        {
            this._DbConexion = dbConnection;
            Repo.SetDialect(Repo.Dialect.Firebird);
            this.iDocumentoFoliosOrigenRepository = _IDocumentoFoliosOrigenRepository ?? new DocumentoFoliosOrigenRepository(dbConnection);
        }

        public int? Add(Venta venta, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            // Convert copies no Id, so the order-number lookup in the VentaSimple overload decides
            // between insert and update.
            return Add(Convert(venta), dbConexion, transaction);
        }

        public int? Add(VentaSimple venta, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // The lookup is scoped by company and branch, so the same No_Orden in another
                // branch counts as new.
                var ventaExist = GetByOrden(venta.No_Orden, venta.sucursal_api_id, venta.empresa_api_id, dbConexion, transaction);

                if (ventaExist == null)
                {
                    // Widened, then cut to one character: "facturada" becomes "FACTURADA" and then
                    // "F", an unknown "xyz" is stored as "x", and null as an empty string.
                    venta.Estatus = GetStatus(venta);
                    venta.Estatus = String.Concat((venta.Estatus ?? "").Take(1));
                    // Two decimals, e.g. 123.456 becomes 123.46; the discount goes through double
                    // and back to float.
                    venta.Importe_Total = Math.Round(venta.Importe_Total, 2);
                    venta.Descuento_Importe = (float)Math.Round(venta.Descuento_Importe, 2);

                    var id = Repo.Insert(dbConexion ?? _DbConexion, venta, transaction);
                    // Skipped for a null or empty list; each link gets the caller's connection and
                    // transaction as passed.
                    if (venta.Documento_FoliosOrigen?.Count() > 0)
                        venta.Documento_FoliosOrigen.ForEach(x => iDocumentoFoliosOrigenRepository.Add(x, dbConexion, transaction));

                    return id;
                }
                else
                {
                    // The stored Id is copied over so Update skips its own lookup; a false result
                    // becomes an exception, which the catch below logs and rethrows.
                    venta.Id = ventaExist.Id;
                    var success = Update(venta, dbConexion, transaction);
                    if (success)
                        return venta.Id;
                    else
                        throw new Exception("Error al actualizar la venta " + venta.No_Orden);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }
        public bool Update(Venta venta, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            return Update(Convert(venta), dbConexion, transaction);
        }

        public bool Update(VentaSimple venta, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // Null and 0 both mean unknown; the order is then found by number, and a missing
                // one is an error, never an insert.
                if (venta.Id == null || venta.Id == 0)
                {
                    var ventaExist = GetByOrden(venta.No_Orden, venta.sucursal_api_id, venta.empresa_api_id, dbConexion, transaction);
                    if (ventaExist == null)
                        throw new Exception("No se encontro ninguna venta " + venta.No_Orden);
                    venta.Id = ventaExist.Id;
                }
                venta.Estatus = GetStatus(venta);
                venta.Estatus = String.Concat((venta.Estatus ?? "").Take(1));
                venta.Importe_Total = Math.Round(venta.Importe_Total, 2);
                venta.Descuento_Importe = (float)Math.Round(venta.Descuento_Importe, 2);

                // Success means at least one row changed; the folio links below are added whatever
                // the result.
                var success = Repo.Update(dbConexion ?? _DbConexion, venta, transaction) > 0;
                if (venta.Documento_FoliosOrigen?.Count() > 0)
                    venta.Documento_FoliosOrigen.ForEach(x => iDocumentoFoliosOrigenRepository.Add(x, dbConexion, transaction));

                return success;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }
        /// <summary>
        /// Lists the orders of one branch. When both limit and offset are 0 the list is unpaged;
        /// otherwise Firebird FIRST/SKIP is used, e.g. limit 20, offset 40 returns rows 41–60, and
        /// a limit of 0 leaves FIRST out.
        /// </summary>
        public List<VentaSimple> GetList(int sucursalId, int empresaId, int limit = 0, int offset = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                var cSql = $@"SELECT[PAGINACION] * FROM VENTAS WHERE empresa_api_id = {empresaId} and sucursal_api_id = {sucursalId}";
                // The leading spaces keep SELECT apart from FIRST, giving "SELECT FIRST 20 SKIP 40
                // *" or "SELECT SKIP 40 *".
                cSql = (limit == 0 && offset == 0) ? cSql.Replace("[PAGINACION]", "") : cSql.Replace("[PAGINACION]", (limit > 0 ? $" FIRST {limit}" : "") + $" SKIP {offset}");
                var ventas = Dapper.SqlMapper.Query<VentaSimple>(dbConexion ?? _DbConexion, cSql, transaction: transaction, commandType: CommandType.Text)?.ToList();
                if (ventas != null)
                    ventas.ForEach(venta =>
                    {
                        venta.Estatus = GetStatus(venta);
                        // One more query per row, for that order's folio links.
                        venta.Documento_FoliosOrigen = iDocumentoFoliosOrigenRepository.GetByFolio(venta.Folio, venta.sucursal_api_id, venta.empresa_api_id, dbConexion, transaction);
                        // Two links with Erp_Folio "A1" and "B2" give "A1,B2"; null or no links
                        // give an empty string.
                        venta.Folio_ERP = venta.Documento_FoliosOrigen == null ? "" : string.Join(",", venta.Documento_FoliosOrigen.Select(x => x.Erp_Folio));
                    });

                return ventas;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                // Failure yields null, not an empty list.
                return null;
            }
        }

        public List<VentaSimple> GetList(int sucursalId, int empresaId, string busqueda, int limit = 0, int offset = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                var cSql = $@"SELECT[PAGINACION] * FROM VENTAS WHERE empresa_api_id = {empresaId} and sucursal_api_id = {sucursalId}[BUSQUEDA]";
                cSql = (limit == 0 && offset == 0) ? cSql.Replace("[PAGINACION]", "") : cSql.Replace("[PAGINACION]", (limit > 0 ? $" FIRST {limit}" : "") + $" SKIP {offset}");
                // The columns and the term are both upper-cased, so matching ignores case.
                cSql = !string.IsNullOrWhiteSpace(busqueda) ? cSql.Replace("[BUSQUEDA]", " and (upper(No_Orden) like @busqueda or upper(Folio) like @busqueda)") : cSql.Replace("[BUSQUEDA]", "");
                // The term is trimmed and wrapped in % for a contains match, e.g. " ab12 " gives
                // "%AB12%"; it is bound even when the clause is left out.
                var ventas = Dapper.SqlMapper.Query<VentaSimple>(dbConexion ?? _DbConexion, cSql, new { busqueda = $"%{busqueda?.Trim().ToUpper()}%" }, transaction: transaction, commandType: CommandType.Text)?.ToList();
                if (ventas != null)
                    ventas.ForEach(venta =>
                    {
                        venta.Estatus = GetStatus(venta);
                        venta.Documento_FoliosOrigen = iDocumentoFoliosOrigenRepository.GetByFolio(venta.Folio, venta.sucursal_api_id, venta.empresa_api_id, dbConexion, transaction);
                        venta.Folio_ERP = venta.Documento_FoliosOrigen == null ? "" : string.Join(",", venta.Documento_FoliosOrigen.Select(x => x.Erp_Folio));
                    });

                return ventas;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                return null;
            }
        }
        /// <summary>
        /// Applies the same filter as the search overload of GetList but with no paging, so it
        /// gives that list's total.
        /// </summary>
        public int GetCountFiltrado(int sucursalId, int empresaId, string busqueda, int limit = 0, int offset = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                var cSql = $@"SELECT COUNT(*) FROM VENTAS WHERE empresa_api_id = {empresaId} and sucursal_api_id = {sucursalId}[BUSQUEDA]";
                cSql = !string.IsNullOrWhiteSpace(busqueda) ? cSql.Replace("[BUSQUEDA]", " and (upper(No_Orden) like @busqueda or upper(Folio) like @busqueda)") : cSql.Replace("[BUSQUEDA]", "");
                return Dapper.SqlMapper.Query<int>(dbConexion ?? _DbConexion, cSql, new { busqueda = $"%{busqueda?.Trim().ToUpper()}%" }, transaction: transaction, commandType: CommandType.Text)?.FirstOrDefault() ?? 0;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                // A failed query also yields 0, the same as no matches.
                return 0;
            }
        }
        /// <summary>
        /// Returns the first matching order, or null when there is none; a failed query is rethrown.
        /// </summary>
        public VentaSimple GetByOrden(string ordenId, int sucursalId, int empresaId, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            // The order number is bound as a parameter; the ids are written into the text.
            var cSql = $@"SELECT * FROM VENTAS WHERE empresa_api_id = {empresaId} and sucursal_api_id = {sucursalId} and NO_ORDEN = @ordenId";
            return Query(cSql, dbConexion, transaction, new { ordenId });
        }

        public VentaSimple GetByFolio(string folio, int sucursalId, int empresaId, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            var cSql = $@"SELECT * FROM VENTAS WHERE empresa_api_id = {empresaId} and sucursal_api_id = {sucursalId} and FOLIO = @folio";
            return Query(cSql, dbConexion, transaction, new { folio });
        }

        /// <summary>
        /// Shared single-row read: takes the first row, fills in its status and folio links, and
        /// rethrows on error, so Add never takes a failed lookup for a new order.
        /// </summary>
        private VentaSimple Query(string cSql, IDbConnection dbConexion = null, IDbTransaction transaction = null, object parametros = null)
        {
            try
            {
                // When several rows match, only the first is kept, with no ordering in the SQL.
                var venta = Dapper.SqlMapper.Query<VentaSimple>(dbConexion ?? _DbConexion, cSql, parametros, transaction: transaction, commandType: CommandType.Text)?.FirstOrDefault();
                if (venta != null)
                {
                    venta.Estatus = GetStatus(venta);
                    venta.Documento_FoliosOrigen = iDocumentoFoliosOrigenRepository.GetByFolio(venta.Folio, venta.sucursal_api_id, venta.empresa_api_id, dbConexion, transaction);
                    venta.Folio_ERP = venta.Documento_FoliosOrigen == null ? "" : string.Join(",", venta.Documento_FoliosOrigen.Select(x => x.Erp_Folio));
                }
                return venta;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }
        /// <summary>
        /// No Id is copied, so updates from a Venta always find the row by order number;
        /// Fecha_Orden_Actualizacion lands in Fecha_Actualizacion, and the folio list is the same
        /// list object, not a copy.
        /// </summary>
        private VentaSimple Convert(Venta venta)
        {
            return new VentaSimple
            {
                empresa_api_id = venta.Empresa_Id,
                sucursal_api_id = venta.Sucursal_Id,
                No_Orden = venta.No_Orden,
                Folio = venta.Folio,
                Estatus = venta.Estatus,
                Descuento_Importe = venta.Descuento_Importe,
                Importe_Total = venta.Importe_Total,
                Fecha_Orden = venta.Fecha_Orden,
                Fecha_Registro = venta.Fecha_Registro,
                Fecha_Actualizacion = venta.Fecha_Orden_Actualizacion,
                Documento_FoliosOrigen = venta.Documento_FoliosOrigen
            };
        }
        /// <summary>
        /// Turns a letter code or full word, in any case, into the full upper-case word; other
        /// values, null among them, are returned unchanged.
        /// </summary>
        private string GetStatus(VentaSimple venta)
        {
            // Add and Update cut the result back to its first letter, so "Pendiente" and "p" are
            // both stored as "P".
            switch (venta.Estatus?.ToUpper())
            {
                case "F": return "FACTURADA";
                case "T": return "TERMINADA";
                case "P": return "PENDIENTE";
                case "C": return "CANCELADO";

                case "FACTURADA": return "FACTURADA";
                case "TERMINADA": return "TERMINADA";
                case "PENDIENTE": return "PENDIENTE";
                case "CANCELADO": return "CANCELADO";
                default: return venta.Estatus;
            }
        }
    }
}
