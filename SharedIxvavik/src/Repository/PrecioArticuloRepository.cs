/*
 * Reads and writes article price rows in the precios_articulos table through Dapper, keyed by
 * company, branch, article key and price-list key. Each method uses the connection argument when
 * given, else the one stored at construction, and passes the optional transaction along. Add looks
 * the row up by its keys and inserts when it is absent. Otherwise it copies the stored id, old
 * price and sync date onto the item and delegates to Update. Lookups, Add and Update rethrow after
 * logging, while Delete and the raw commands return false.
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
    public class PrecioArticuloRepository : IPrecioArticuloRepository
    {
        /// <summary>
        /// Connection used when a caller passes none; any transaction given must be open on the
        /// connection actually used.
        /// </summary>
        public IDbConnection _DbConexion { get; set; }

        /// <summary>
        /// Builds the connection from configuration via the DBContext instance and selects the
        /// Firebird dialect through Repo for the Insert, Update and Delete calls.
        /// </summary>
        public PrecioArticuloRepository(DBConfig cfgBD)
        {
            _DbConexion = DBContext.GetInstance().GetConnection(cfgBD);
            Repo.SetDialect(Repo.Dialect.Firebird);
        }

        /// <summary>
        /// Accepts an existing connection; the dialect is still set through Repo.
        /// </summary>
        public PrecioArticuloRepository(IDbConnection dbConnection)
        {
            _DbConexion = dbConnection;
            Repo.SetDialect(Repo.Dialect.Firebird);
        }

        /// <summary>
        /// Lists all price-list rows of an article in one branch; an empty list means none, while
        /// null means the query failed and was logged.
        /// </summary>
        public List<PrecioPublicacion>? GetByClaveArticulo(string claveArticulo, int sucursalId, int empresaId, IDbConnection? dbConexion = null, IDbTransaction? transaction = null)
        {
            try
            {
                var cSqlComand = "SELECT * FROM precios_articulos WHERE empresa_api_id = @empresaId and sucursal_api_id = @sucursalId and clave_articulo = @claveArticulo";
                var parameters = new { empresaId, sucursalId, claveArticulo };
                return dbConexion != null
                    ? dbConexion.Query<PrecioPublicacion>(cSqlComand, parameters, transaction: transaction).ToList()
                    : _DbConexion.Query<PrecioPublicacion>(cSqlComand, parameters, transaction: transaction).ToList();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                return null;
            }
        }

        /// <summary>
        /// Returns null when no row matches; a failed query is logged and rethrown, so a failed
        /// lookup in Add does not lead to an insert.
        /// </summary>
        public PrecioPublicacion? GetByClaveArticulo(string claveArticulo, string claveListaPrecio, int sucursalId, int empresaId, IDbConnection? dbConexion = null, IDbTransaction? transaction = null)
        {
            try
            {
                var cSqlComand = "SELECT * FROM precios_articulos WHERE empresa_api_id = @empresaId and sucursal_api_id = @sucursalId and clave_articulo = @claveArticulo and clave_lista_precio = @claveListaPrecio";
                var parameters = new { empresaId, sucursalId, claveArticulo, claveListaPrecio };
                // FirstOrDefault yields null when the article has no row for this price list, and
                // the first row when there are duplicates.
                return dbConexion != null ? dbConexion.Query<PrecioPublicacion>(cSqlComand, parameters, transaction: transaction).FirstOrDefault() : _DbConexion.Query<PrecioPublicacion>(cSqlComand, parameters, transaction: transaction).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        #region Comandos

        /// <summary>
        /// Returns Insert's result for a new row or the existing id after a successful update; an
        /// update that changes no row throws, and every failure is logged and rethrown.
        /// </summary>
        public int? Add(PrecioPublicacion item, IDbConnection? dbConexion = null, IDbTransaction? transaction = null)
        {
            try
            {
                // Unlike the stock repository, the price-list key is used exactly as given, with
                // no fallback when it is empty.
                var itemInDb = GetByClaveArticulo(item.Clave_Articulo, item.Clave_Lista_Precio, item.sucursal_api_id, item.empresa_api_id, dbConexion, transaction);

                if(itemInDb == null)
                {
                    // A new price has no predecessor, so the previous price starts at zero.
                    item.Precio_Anterior = 0;
                    item.Fecha_Actualizacion = DateTime.Now;
                    return dbConexion != null ? dbConexion.Insert(item, transaction: transaction) : _DbConexion.Insert(item, transaction: transaction);
                }
                else
                {
                    item.Id = itemInDb.Id;
                    // Keeps the stored price as the previous one, e.g. stored 100 and incoming 120
                    // leaves Precio 120 with Precio_Anterior 100.
                    item.Precio_Anterior = itemInDb.Precio;
                    // The stored sync date survives the update instead of being overwritten by the
                    // incoming item's value.
                    item.Fecha_Sincronizacion = itemInDb.Fecha_Sincronizacion;

                    if (Update(item, dbConexion, transaction))
                        return item.Id;
                    else
                        throw new Exception("Error al actualizar el precio del articulo " + item.Clave_Articulo);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Updates by id and returns true when a row changed; exceptions are logged and rethrown.
        /// </summary>
        public bool Update(PrecioPublicacion item, IDbConnection? dbConexion = null, IDbTransaction? transaction = null)
        {
            try
            {
                // An id of null or 0 triggers a lookup by keys and throws when nothing matches;
                // only then is the stored sync date copied, so an item with its own id writes its
                // own Fecha_Sincronizacion.
                if (item.Id == null || item.Id == 0)
                {
                    var itemDB = GetByClaveArticulo(item.Clave_Articulo, item.Clave_Lista_Precio, item.sucursal_api_id, item.empresa_api_id, dbConexion, transaction);

                    if (itemDB == null)
                        throw new Exception("No se encontro ningun precio del articulo " + item.Clave_Articulo);

                    item.Id = itemDB.Id;
                    item.Fecha_Sincronizacion = itemDB.Fecha_Sincronizacion;
                }

                // Every update, including those from Add, stamps the current local time.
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
        /// Sets only the sync date by id; false covers both an unknown id and a failed command.
        /// </summary>
        public bool UpdateFechaSincronizacion(int id, DateTime fechaSincro, IDbConnection? dbConexion = null, IDbTransaction? transaction = null)
        {
            return Execute("UPDATE precios_articulos SET Fecha_Sincronizacion = @Fecha_Sincronizacion WHERE ID = @ID;", new {Fecha_Sincronizacion = fechaSincro, ID = id }, dbConexion, transaction);
        }

        /// <summary>
        /// When the id must be resolved and no row matches, the exception thrown inside the try is
        /// caught, logged and returned as false.
        /// </summary>
        public bool Delete(PrecioPublicacion item, IDbConnection? dbConexion = null, IDbTransaction? transaction = null)
        {
            try
            {
                if (item.Id == null || item.Id == 0)
                {
                    var itemDB = GetByClaveArticulo(item.Clave_Articulo, item.Clave_Lista_Precio, item.sucursal_api_id, item.empresa_api_id, dbConexion, transaction);

                    if (itemDB == null)
                        throw new Exception("No se encontro ningun precio del articulo " + item.Clave_Articulo);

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
        /// The id is formatted into the statement text; the result is false when nothing was
        /// deleted or the command failed.
        /// </summary>
        public bool DeleteById(int id, IDbConnection? dbConexion = null, IDbTransaction? transaction = null)
        {
            string cSql = string.Format("DELETE FROM precios_articulos WHERE id = {0}", id);
            return Execute(cSql, null, dbConexion, transaction);
        }
        /// <summary>
        /// Executes a command on the chosen connection; true only when at least one row was
        /// affected, false on zero rows or a logged exception.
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
