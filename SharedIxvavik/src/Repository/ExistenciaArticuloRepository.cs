/*
 * Reads and writes article stock rows in the existencias_articulo table through Dapper, keyed by
 * company, branch, article key and warehouse key. Every method runs on the connection passed in
 * when there is one, otherwise on the connection stored at construction, and forwards the optional
 * transaction so a caller can group several calls. Add works as an upsert: it looks the row up by
 * its keys and inserts when none is found. Otherwise it copies the stored id, previous stock and
 * sync date onto the item and calls Update. Failures are logged and then rethrown or turned into
 * null or false, depending on the method.
 */
using Dapper;
using Serilog;
using SharedIxvavik.Interfaces.IRepository;
using SharedIxvavik.Library;
using SharedIxvavik.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SharedIxvavik.Repository
{
    public class ExistenciaArticuloRepository : IExistenciaArticuloRepository
    {
        /// <summary>
        /// Default connection, used whenever a method is called without its own connection; a
        /// transaction passed with it must belong to that same connection.
        /// </summary>
        public IDbConnection _DbConexion { get; set; }

        /// <summary>
        /// Builds the default connection from configuration through the DBContext instance and
        /// selects the Firebird dialect through Repo, which the Insert, Update and Delete calls
        /// below depend on.
        /// </summary>
        public ExistenciaArticuloRepository(DBConfig cfgBD)
        {
            _DbConexion = DBContext.GetInstance().GetConnection(cfgBD);
            Repo.SetDialect(Repo.Dialect.Firebird);
        }

        /// <summary>
        /// Uses a caller-supplied connection instead of building one; the Firebird dialect is still
        /// selected here.
        /// </summary>
        public ExistenciaArticuloRepository(IDbConnection dbConnection)
        {
            _DbConexion = dbConnection;
            Repo.SetDialect(Repo.Dialect.Firebird);
        }

        /// <summary>
        /// Returns every warehouse row of one article in a branch, possibly an empty list; on a
        /// query failure it logs and returns null instead of throwing, so callers must tell null
        /// from empty.
        /// </summary>
        public List<ExistenciaPublicacion>? GetByClaveArticulo(string claveArticulo, int sucursalId, int empresaId, IDbConnection? dbConexion = null, IDbTransaction? transaction = null)
        {
            try
            {
                var cSqlComand = "SELECT * FROM existencias_articulo WHERE empresa_api_id = @empresaId and sucursal_api_id = @sucursalId and clave_articulo = @claveArticulo";
                var parameters = new { empresaId, sucursalId, claveArticulo };
                return dbConexion != null
                    ? dbConexion.Query<ExistenciaPublicacion>(cSqlComand, parameters, transaction: transaction).ToList()
                    : _DbConexion.Query<ExistenciaPublicacion>(cSqlComand, parameters, transaction: transaction).ToList();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                return null;
            }
        }

        /// <summary>
        /// Returns the single row for the article in one warehouse, or null when no row exists; a
        /// failed query is logged and rethrown, so Add does not take it for "insert".
        /// </summary>
        public ExistenciaPublicacion? GetByClaveArticulo(string claveArticulo, string claveAlmacen, int sucursalId, int empresaId, IDbConnection? dbConexion = null, IDbTransaction? transaction = null)
        {
            try
            {
                var cSqlComand = "SELECT * FROM existencias_articulo WHERE empresa_api_id = @empresaId and sucursal_api_id = @sucursalId and clave_articulo = @claveArticulo and clave_almacen = @claveAlmacen";
                var parameters = new { empresaId, sucursalId, claveArticulo, claveAlmacen };
                // FirstOrDefault takes the first row when several share the same keys, and gives
                // null when there are none.
                return dbConexion != null ? dbConexion.Query<ExistenciaPublicacion>(cSqlComand, parameters, transaction: transaction).FirstOrDefault() : _DbConexion.Query<ExistenciaPublicacion>(cSqlComand, parameters, transaction: transaction).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        #region Comandos

        /// <summary>
        /// Returns the result of Insert for a new row, or the existing row's id after an update;
        /// any failure, including a lookup error or an update that touches no row, is logged and
        /// rethrown.
        /// </summary>
        public int? Add(ExistenciaPublicacion item, IDbConnection? dbConexion = null, IDbTransaction? transaction = null)
        {
            try
            {
                // The warehouse key falls back to the alternate field when empty, e.g.
                // Clave_Almacen "" with _Clave_Almacen "A1" becomes "A1"; this must happen before
                // the lookup, which matches on it.
                item.Clave_Almacen = (string.IsNullOrEmpty(item.Clave_Almacen)) ? item._Clave_Almacen : item.Clave_Almacen;

                var itemInDb = GetByClaveArticulo(item.Clave_Articulo, item.Clave_Almacen, item.sucursal_api_id, item.empresa_api_id, dbConexion, transaction);

                if(itemInDb == null)
                {
                    // A first-time row has no earlier stock, so the previous stock starts at zero.
                    item.Exist_Anterior = 0;
                    item.Fecha_Actualizacion = DateTime.Now;
                    return dbConexion != null ? dbConexion.Insert(item, transaction: transaction) : _DbConexion.Insert(item, transaction: transaction);
                }
                else
                {
                    // Setting the id here makes Update skip its own lookup and write straight to
                    // this row.
                    item.Id = itemInDb.Id;
                    // Keeps the stock that was stored before this write, e.g. stored 10 and
                    // incoming 7 leaves Existencia 7 with Exist_Anterior 10.
                    item.Exist_Anterior = itemInDb.Existencia;
                    // Carries over the stored sync date so the update does not replace it with
                    // whatever the incoming item holds.
                    item.Fecha_Sincronizacion = itemInDb.Fecha_Sincronizacion;

                    if (Update(item, dbConexion, transaction))
                        return item.Id;
                    else
                        throw new Exception("Error al actualizar la existencia del articulo " + item.Clave_Articulo);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Writes the whole item by id and returns true when at least one row changed; errors are
        /// logged and rethrown.
        /// </summary>
        public bool Update(ExistenciaPublicacion item, IDbConnection? dbConexion = null, IDbTransaction? transaction = null)
        {
            try
            {            
                item.Clave_Almacen = (string.IsNullOrEmpty(item.Clave_Almacen)) ? item._Clave_Almacen : item.Clave_Almacen;

                // Without a usable id (null or 0) the row is located by its keys; a missing row
                // throws. The stored sync date is copied only in this branch, so a caller that
                // supplies an id writes its own Fecha_Sincronizacion.
                if (item.Id == null || item.Id == 0)
                {
                    var itemDB = GetByClaveArticulo(item.Clave_Articulo, item.Clave_Almacen, item.sucursal_api_id, item.empresa_api_id, dbConexion, transaction);
                    
                    if (itemDB == null)
                        throw new Exception("No se encontro ninguna existencia del articulo " + item.Clave_Articulo);

                    item.Id = itemDB.Id;
                    item.Fecha_Sincronizacion = itemDB.Fecha_Sincronizacion;
                }

                // The update time is set on every update, including the ones Add makes.
                item.Fecha_Actualizacion = DateTime.Now;
                return (dbConexion != null ? dbConexion.Update(item, transaction: transaction) : _DbConexion.Update(item, transaction: transaction)) > 0;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }
        /// <summary>
        /// Changes only the sync date of the row with this id; false means no row had that id or
        /// the command failed (logged in Execute).
        /// </summary>
        public bool UpdateFechaSincronizacion(int id, DateTime fechaSincro, IDbConnection? dbConexion = null, IDbTransaction? transaction = null)
        {
            return Execute("UPDATE existencias_articulo SET Fecha_Sincronizacion = @Fecha_Sincronizacion WHERE ID = @ID;", new { Fecha_Sincronizacion = fechaSincro , ID = id }, dbConexion, transaction);
        }
        /// <summary>
        /// Unlike Update, a row that cannot be found by its keys raises inside the try, so it ends
        /// up logged and returned as false rather than thrown.
        /// </summary>
        public bool Delete(ExistenciaPublicacion item, IDbConnection? dbConexion = null, IDbTransaction? transaction = null)
        {
            try
            {
                item.Clave_Almacen = (string.IsNullOrEmpty(item.Clave_Almacen)) ? item._Clave_Almacen : item.Clave_Almacen;

                if (item.Id == null || item.Id == 0)
                {
                    var itemDB = GetByClaveArticulo(item.Clave_Articulo, item.Clave_Almacen, item.sucursal_api_id, item.empresa_api_id, dbConexion, transaction);

                    if (itemDB == null)
                        throw new Exception("No se encontro ninguna existencia del articulo " + item.Clave_Articulo);

                    item.Id = itemDB.Id;
                }

                return (dbConexion != null ? dbConexion.Delete(item, transaction: transaction) : _DbConexion.Delete(item, transaction: transaction)) > 0;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                return false;
            }
        }

        /// <summary>
        /// The integer id is formatted into the SQL text; returns false when no row matched or the
        /// command failed.
        /// </summary>
        public bool DeleteById(int id, IDbConnection? dbConexion = null, IDbTransaction? transaction = null)
        {
            string cSql = string.Format("DELETE FROM existencias_articulo WHERE id = {0}", id);
            return Execute(cSql, null, dbConexion, transaction);
        }
        /// <summary>
        /// Runs a command on the chosen connection and reports whether any row was affected;
        /// exceptions are logged and become false.
        /// </summary>
        private bool Execute(string cSql, object? param = null, IDbConnection? dbConexion = null, IDbTransaction? transaction = null)
        {
            try
            {
                return ((dbConexion != null) ? dbConexion.Execute(cSql, param, transaction) : _DbConexion.Execute(cSql, param, transaction)) > 0;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                return false;
            }
        }

        #endregion Comandos
    }
}
