/*
 * Reads and writes rows of the articulos table through Dapper queries written in Firebird SQL, and
 * fills each article's price and stock rows through two child repositories. Every public data
 * method takes an optional connection and transaction; when the connection is null it falls back
 * to _DbConexion, which lets callers run several calls inside one transaction. Reads are always
 * limited to one empresa_api_id and sucursal_api_id pair. Add and Update both save child lists
 * through the child repositories' Add methods. GetDiferencias and RestaurarDiferencias are used as
 * a pair: the first flags and loads changed stock and price rows, and the second marks them as
 * current. Errors are handled in three ways: list and count reads log and return null or 0;
 * GetByClave, Add, Update and RestaurarDiferencias log and rethrow; Delete and Execute log and
 * return false.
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
    /// <summary>
    /// Repository for articulos rows, combining each article with its price and stock rows.
    /// </summary>
    public class ArticuloRepository : IArticuloRepository
    {
        /// <summary>
        /// Child repositories that load and save price and stock rows, matched by article clave,
        /// branch and company.
        /// </summary>
        private readonly IPrecioArticuloRepository iPrecioArticuloRepository;
        private readonly IExistenciaArticuloRepository iExistenciaArticuloRepository;

        /// <summary>
        /// Default connection, used by every method whose dbConexion argument is null.
        /// </summary>
        public IDbConnection _DbConexion { get; set; }

        /// <summary>
        /// Builds its own child repositories from the same configuration, and gets the connection
        /// from the DBContext instance.
        /// </summary>
        public ArticuloRepository(DBConfig cfgBD)
        {
            _DbConexion = DBContext.GetInstance().GetConnection(cfgBD);
            Repo.SetDialect(Repo.Dialect.Firebird);
            this.iPrecioArticuloRepository = new PrecioArticuloRepository(cfgBD);
            this.iExistenciaArticuloRepository = new ExistenciaArticuloRepository(cfgBD);
        }
        /// <summary>
        /// Takes the child repositories from the caller, while the connection still comes from the
        /// DBContext instance for cfgBD.
        /// </summary>
        public ArticuloRepository(DBConfig cfgBD, IPrecioArticuloRepository iPrecioArticuloRepository, IExistenciaArticuloRepository iExistenciaArticuloRepository)
        {
            _DbConexion = DBContext.GetInstance().GetConnection(cfgBD);
            Repo.SetDialect(Repo.Dialect.Firebird);
            this.iPrecioArticuloRepository = iPrecioArticuloRepository;
            this.iExistenciaArticuloRepository = iExistenciaArticuloRepository;
        }

        /// <summary>
        /// Uses the given connection as is, with no lookup through DBContext.
        /// </summary>
        public ArticuloRepository(IDbConnection dbConnection, IPrecioArticuloRepository iPrecioArticuloRepository, IExistenciaArticuloRepository iExistenciaArticuloRepository)
        {
            _DbConexion = dbConnection;
            Repo.SetDialect(Repo.Dialect.Firebird);
            this.iPrecioArticuloRepository = iPrecioArticuloRepository;
            this.iExistenciaArticuloRepository = iExistenciaArticuloRepository;
        }

        /// <summary>
        /// Returns full Articulo objects with their price and stock lists attached by GetArt. It
        /// gives an empty list when no rows match, and null when an error is logged. The
        /// [PAGINACION] marker has no space after SELECT, so every replacement text starts with a
        /// space.
        /// </summary>
        public List<Articulo> GetList(int sucursalId, int empresaId, int limit = 0, int offset = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                string sql = $"SELECT[PAGINACION] * FROM articulos WHERE empresa_api_id = {empresaId} and sucursal_api_id = {sucursalId}";

                // Paging applies only when limit or offset is nonzero. Example: limit 20, offset
                // 40 gives "SELECT FIRST 20 SKIP 40 *"; with limit 0 and offset 5, FIRST is left
                // out and every row after the fifth is returned.
                sql = (limit == 0 && offset == 0) ? sql.Replace("[PAGINACION]", "") : sql.Replace("[PAGINACION]", (limit > 0 ? $" FIRST {limit}" : "") + $" SKIP {offset}");

                var lstArticulos = (dbConexion ?? _DbConexion).Query<Articulo>(sql, transaction: transaction)?.ToList();
                // GetArt changes each article in place, so its return value is not needed here.
                // The caller's dbConexion is passed on even when it is null, and the child
                // repositories then use their own default connection.
                if (lstArticulos != null ? lstArticulos.Count() > 0 : false)
                    lstArticulos.ForEach(art => GetArt(art, dbConexion, transaction));

                return lstArticulos;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }
            return null;
        }

        /// <summary>
        /// Search overload that returns lighter ArticuloSimple rows, with the total stock and one
        /// price computed for each row.
        /// </summary>
        public List<ArticuloSimple> GetList(int sucursalId, int empresaId, string busqueda, int limit = 0, int offset = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // The text is uppercased so it can match the upper(...) column comparisons.
                // Example: " tor " becomes "TOR", and the parameter becomes "%TOR%", which matches
                // any clave, sku or nombre containing TOR. Text made only of spaces trims to "",
                // so no filter is added.
                busqueda = string.IsNullOrEmpty(busqueda) ? busqueda : busqueda.Trim().ToUpper();
                string sql = $"SELECT[PAGINACION] * FROM articulos WHERE empresa_api_id = {empresaId} and sucursal_api_id = {sucursalId}[BUSQUEDA]";

                sql = (limit == 0 && offset == 0) ? sql.Replace("[PAGINACION]", "") : sql.Replace("[PAGINACION]", (limit > 0 ? $" FIRST {limit}" : "") + $" SKIP {offset}");
                // The search text is sent as a parameter and is not spliced into the SQL, so
                // quotes typed by the user cannot change the query.
                sql = (!string.IsNullOrWhiteSpace(busqueda)) ? sql.Replace("[BUSQUEDA]", " and (upper(clave) like @BUSQUEDA or upper(sku) like @BUSQUEDA or upper(nombre) like @BUSQUEDA)") : sql.Replace("[BUSQUEDA]", "");

                // The BUSQUEDA value only has an effect when the filter text was added above.
                var lstArticulos = (dbConexion ?? _DbConexion).Query<ArticuloSimple>(sql, new { BUSQUEDA = $"%{busqueda}%" }, transaction: transaction)?.ToList();
                if (lstArticulos != null ? lstArticulos.Count() > 0 : false)
                    lstArticulos.ForEach(art =>
                    {
                        // The child lookups below read these properties, so they are set from the
                        // method's arguments first.
                        art.Empresa_Id = empresaId;
                        art.Sucursal_Id = sucursalId;

                        // A null stock list is replaced with an empty one. Existencias becomes the
                        // sum of all stock rows (for example 3 and 4.5 give 7.5) and is left as
                        // loaded when there are no rows.
                        art.ExistenciaPublicaciones = iExistenciaArticuloRepository.GetByClaveArticulo(art.Clave, art.Sucursal_Id, art.Empresa_Id.GetValueOrDefault(), dbConexion, transaction);
                        art.ExistenciaPublicaciones = art.ExistenciaPublicaciones ?? new List<ExistenciaPublicacion>();
                        if (art.ExistenciaPublicaciones.Count() > 0)
                            art.Existencias = (float)art.ExistenciaPublicaciones.Sum(x => x.Existencia);

                        // Only the first price row is used. With price rows 100 and 90, Precio
                        // becomes 100. The price list itself may stay null.
                        art.PreciosPublicacion = iPrecioArticuloRepository.GetByClaveArticulo(art.Clave, art.Sucursal_Id, art.Empresa_Id.GetValueOrDefault(), dbConexion, transaction);
                        if (art.PreciosPublicacion?.Count() > 0)
                            art.Precio = (float)(art.PreciosPublicacion.FirstOrDefault()?.Precio ?? decimal.Zero);
                    });

                return lstArticulos;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }
            return null;
        }

        /// <summary>
        /// Counts rows with the same company, branch and search filter as the search overload, so
        /// the total matches the pages it returns. It returns 0 both when nothing matches and after
        /// a logged error.
        /// </summary>
        public int GetCountFiltrado(int sucursalId, int empresaId, string busqueda, int limit = 0, int offset = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                busqueda = string.IsNullOrEmpty(busqueda) ? busqueda : busqueda.Trim().ToUpper();
                string sql = $"SELECT COUNT(*) FROM articulos WHERE empresa_api_id = {empresaId} and sucursal_api_id = {sucursalId}[BUSQUEDA]";

                sql = (!string.IsNullOrWhiteSpace(busqueda)) ? sql.Replace("[BUSQUEDA]", " and (upper(clave) like @BUSQUEDA or upper(sku) like @BUSQUEDA or upper(nombre) like @BUSQUEDA)") : sql.Replace("[BUSQUEDA]", "");

                return (dbConexion ?? _DbConexion).Query<int>(sql, new { BUSQUEDA = $"%{busqueda}%" }, transaction: transaction).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }
            return 0;
        }

        /// <summary>
        /// Selects light columns with Existencias and Precio fixed at 0, plus two flags from
        /// subqueries. A flag is true when any stock row's existencia differs from exist_anterior,
        /// or any price row's precio differs from precio_anterior, for the same clave, branch and
        /// company. Child rows are loaded only for the flagged kinds.
        /// </summary>
        public List<ArticuloSimple> GetDiferencias(int sucursalId, int empresaId, int limit = 0, int offset = 0, DateTime? fechaUpdate = null, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            string sql = $"SELECT[PAGINACION] aa.empresa_api_id Empresa_Id, aa.sucursal_api_id Sucursal_Id, aa.clave, aa.sku, aa.nombre, 0 Existencias, 0 Precio, aa.idArticuloMeli, aa.STATUS_CONNECTION,\r\n                 (select count(*) > 0 from existencias_articulo ea2 where ea2.existencia != ea2.exist_anterior and ea2.clave_articulo = aa.clave and ea2.sucursal_api_id = aa.sucursal_api_id and ea2.empresa_api_id = aa.empresa_api_id) Diferencia_Existencia, \r\n                 (select count(*) > 0 from precios_articulos pa2 where pa2.precio != pa2.precio_anterior and pa2.clave_articulo = aa.clave and pa2.sucursal_api_id = aa.sucursal_api_id and pa2.empresa_api_id = aa.empresa_api_id) Diferencia_Precio\r\n            FROM articulos aa WHERE aa.empresa_api_id = {empresaId} and aa.sucursal_api_id = {sucursalId}[FECHA_ACTUALIZACION]";

            try
            {
                // The date is cut to the minute, so the filter reaches back to the start of that
                // minute. Example: a fechaUpdate of 10:15:40 becomes '... 10:15', and a row
                // updated at 10:15:05 is still included.
                sql = (fechaUpdate != null) ? sql.Replace("[FECHA_ACTUALIZACION]", $" and fecha_actualizacion >= '{(fechaUpdate ?? DateTime.Now).ToString("yyyy-MM-dd HH:mm")}'") : sql.Replace("[FECHA_ACTUALIZACION]", "");
                sql = (limit == 0 && offset == 0) ? sql.Replace("[PAGINACION]", "") : sql.Replace("[PAGINACION]", (limit > 0 ? $" FIRST {limit}" : "") + $" SKIP {offset}");

                var lstArticulos = (dbConexion ?? _DbConexion).Query<ArticuloSimple>(sql, transaction: transaction)?.ToList();
                if (lstArticulos != null ? lstArticulos.Count() > 0 : false)
                    lstArticulos.ForEach(art =>
                    {
                        // When a flag is false, the value stays at the query's 0 and the list is
                        // not loaded, so RestaurarDiferencias leaves that kind alone.
                        if (art.Diferencia_Existencia)
                        {
                            art.ExistenciaPublicaciones = iExistenciaArticuloRepository.GetByClaveArticulo(art.Clave, art.Sucursal_Id, art.Empresa_Id.GetValueOrDefault(), dbConexion, transaction);
                            art.ExistenciaPublicaciones = art.ExistenciaPublicaciones ?? new List<ExistenciaPublicacion>();
                            if (art.ExistenciaPublicaciones.Count() > 0)
                                art.Existencias = (float)art.ExistenciaPublicaciones.Sum(x => x.Existencia);
                        }

                        if (art.Diferencia_Precio)
                        {
                            art.PreciosPublicacion = iPrecioArticuloRepository.GetByClaveArticulo(art.Clave, art.Sucursal_Id, art.Empresa_Id.GetValueOrDefault(), dbConexion, transaction);
                            if (art.PreciosPublicacion?.Count() > 0)
                                art.Precio = (float)(art.PreciosPublicacion.FirstOrDefault()?.Precio ?? decimal.Zero);
                        }
                    });

                return lstArticulos;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }
            return null;
        }

        /// <summary>
        /// Looks up one article by exact clave, with a null clave sent as "". If several rows
        /// match, only the first is used. Unlike the list reads, errors are rethrown here, so Add,
        /// Update and Delete never treat a failed lookup as "not found".
        /// </summary>
        public Articulo GetByClave(string clave, int sucursalId, int empresaId, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                Articulo art = (dbConexion ?? _DbConexion).Query<Articulo>($"SELECT * FROM articulos WHERE empresa_api_id = {empresaId} and sucursal_api_id = {sucursalId} and clave = @CLAVE", new { CLAVE = clave ?? "" }, transaction: transaction).FirstOrDefault();
                if (art != null)
                    return GetArt(art, dbConexion, transaction);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
            return null;
        }

        /// <summary>
        /// Attaches the price and stock lists to the given object, using the lowercase
        /// empresa_api_id and sucursal_api_id properties, and returns that same object. Null
        /// results from the children are kept as they are.
        /// </summary>
        private Articulo GetArt(Articulo art, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            art.PreciosPublicacion = iPrecioArticuloRepository.GetByClaveArticulo(art.Clave, art.sucursal_api_id, art.empresa_api_id, dbConexion, transaction);
            art.ExistenciaPublicaciones = iExistenciaArticuloRepository.GetByClaveArticulo(art.Clave, art.sucursal_api_id, art.empresa_api_id, dbConexion, transaction);
            return art;
        }

        /// <summary>
        /// Works as an upsert keyed by clave, branch and company: it inserts when no row exists and
        /// otherwise hands off to Update. Every error is logged and rethrown, so the caller can
        /// roll back its transaction.
        /// </summary>
        public int? Add(Articulo art, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // The lookup uses the caller's connection and transaction, so it sees rows written
                // earlier in the caller's open transaction.
                var artEncontrado = GetByClave(art.Clave, art.sucursal_api_id, art.empresa_api_id, dbConexion, transaction);
                if (artEncontrado == null)
                {
                    // Si no existe el articulo
                    art.Fecha_Registro = DateTime.Now;
                    art.Fecha_Actualizacion = DateTime.Now;

                    // The article row is inserted before its child rows, and the insert result is
                    // returned as the new id.
                    var result = (dbConexion ?? _DbConexion).Insert(art, transaction);

                    if (art.ExistenciaPublicaciones?.Count() > 0)
                        art.ExistenciaPublicaciones.ForEach(e => iExistenciaArticuloRepository.Add(e, dbConexion, transaction));

                    if (art.PreciosPublicacion?.Count() > 0)
                        art.PreciosPublicacion.ForEach(p => iPrecioArticuloRepository.Add(p, dbConexion, transaction));

                    return result;
                }
                else
                {
                    // Si existe el articulo
                    art.Id = artEncontrado.Id;
                    // The stored creation and sync dates are copied onto the incoming object,
                    // because Update writes the whole object and would otherwise overwrite them
                    // with the incoming values.
                    art.Fecha_Registro = artEncontrado.Fecha_Registro;
                    art.Fecha_Sincronizacion = artEncontrado.Fecha_Sincronizacion;
                    if (Update(art, dbConexion, transaction))
                    {
                        return art.Id;
                    }
                    else
                    {
                        // A false result from Update (no rows changed) is turned into an
                        // exception, so Add never returns an id for a row it failed to save.
                        throw new Exception("Error al actualizar el articulo " + art.Clave);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Writes the whole article and then saves its child lists through the child repositories'
        /// Add methods, whatever the update returned. It returns true only when at least one
        /// article row changed.
        /// </summary>
        public bool Update(Articulo art, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // When no Id is set, the stored row is found by clave and its Id and dates are
                // reused; if no row exists, an exception is thrown.
                if (art.Id == null || art.Id == 0)
                {
                    // Si no existe el articulo entonces lo buscamos
                    var artEncontrado = GetByClave(art.Clave, art.sucursal_api_id, art.empresa_api_id, dbConexion, transaction);
                    if (artEncontrado == null)
                        throw new Exception("No se encontro ningun articulo " + art.Clave);

                    art.Id = artEncontrado.Id;
                    art.Fecha_Registro = artEncontrado.Fecha_Registro;
                    art.Fecha_Sincronizacion = artEncontrado.Fecha_Sincronizacion;
                }

                art.Fecha_Actualizacion = DateTime.Now;
                var result = (dbConexion ?? _DbConexion).Update(art, transaction) > 0;

                if (art.ExistenciaPublicaciones?.Count() > 0)
                    art.ExistenciaPublicaciones.ForEach(e => iExistenciaArticuloRepository.Add(e, dbConexion, transaction));

                if (art.PreciosPublicacion?.Count() > 0)
                    art.PreciosPublicacion.ForEach(p => iPrecioArticuloRepository.Add(p, dbConexion, transaction));

                return result;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Some statuses are stored under a different code: 429 and 522 become 408, 422 becomes
        /// 500, and 0 becomes 400. Other codes are stored unchanged. None of the mapped results
        /// matches a later check, so the order of the checks does not matter.
        /// </summary>
        public bool UpdateStatusConexion(int id, System.Net.HttpStatusCode status, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            if (status == System.Net.HttpStatusCode.TooManyRequests || (int)status == 522)
                status = System.Net.HttpStatusCode.RequestTimeout;
            if (status == System.Net.HttpStatusCode.UnprocessableEntity)
                status = System.Net.HttpStatusCode.InternalServerError;
            if (status == 0)
                status = System.Net.HttpStatusCode.BadRequest;

            return Execute($"UPDATE ARTICULOS SET STATUS_CONNECTION = @STATUS_CONNECTION WHERE ID = @ID;", new { STATUS_CONNECTION = status, ID = id }, dbConexion, transaction);
        }
        /// <summary>
        /// This and the next two methods each set a single column by ID through Execute. They
        /// return false when no row matched or after a logged error.
        /// </summary>
        public bool UpdateIdArticuloMeli(int id, int idArticuloMeli, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            return Execute($"UPDATE ARTICULOS SET IDARTICULOMELI = @IDARTICULOMELI WHERE ID = @ID;", new { IDARTICULOMELI = idArticuloMeli, ID = id }, dbConexion, transaction);
        }
        public bool UpdateFechaSincronizacion(int id, DateTime fechaSincro, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            return Execute($"UPDATE ARTICULOS SET Fecha_Sincronizacion = @Fecha_Sincronizacion WHERE ID = @ID;", new { Fecha_Sincronizacion = fechaSincro, ID = id }, dbConexion, transaction);
        }
        public bool UpdateFechaActualizacion(int id, DateTime fechaUpdate, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            return Execute($"UPDATE ARTICULOS SET Fecha_Actualizacion = @Fecha_Actualizacion WHERE ID = @ID;", new { Fecha_Actualizacion = fechaUpdate, ID = id }, dbConexion, transaction);
        }

        /// <summary>
        /// Expects an object returned by GetDiferencias. It returns true unless a child Update
        /// throws, and the return values of the child Update calls are not checked.
        /// </summary>
        public bool RestaurarDiferencias(ArticuloSimple art, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // Only the kinds flagged as changed are updated, and only when their lists were
                // loaded by GetDiferencias. The previous value is set to the current one, so the
                // row no longer counts as changed.
                if (art.Diferencia_Existencia && art.ExistenciaPublicaciones?.Count() > 0)
                    art.ExistenciaPublicaciones.ForEach(e => { e.Exist_Anterior = e.Existencia; iExistenciaArticuloRepository.Update(e, dbConexion, transaction); });

                if (art.Diferencia_Precio && art.PreciosPublicacion?.Count() > 0)
                    art.PreciosPublicacion.ForEach(p => { p.Precio_Anterior = p.Precio; iPrecioArticuloRepository.Update(p, dbConexion, transaction); });

                return true;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Finds the Id by clave when it is missing, as Update does. Unlike Update, every error
        /// here, including "not found", is logged and turned into false instead of being thrown.
        /// </summary>
        public bool Delete(Articulo art, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                if (art.Id == null || art.Id == 0)
                {
                    // Si no existe el articulo entonces lo buscamos
                    var artEncontrado = GetByClave(art.Clave, art.sucursal_api_id, art.empresa_api_id, dbConexion, transaction);
                    if (artEncontrado == null)
                        throw new Exception("No se encontro ningun articulo " + art.Clave);

                    art.Id = artEncontrado.Id;
                }

                return (dbConexion ?? _DbConexion).Delete(art, transaction) > 0;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }
            return false;
        }

        /// <summary>
        /// The id is an int placed straight into the SQL. The method returns false when no row was
        /// deleted or after a logged error.
        /// </summary>
        public bool DeleteById(int id, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            return Execute($"DELETE FROM articulos WHERE id = {id}", null, dbConexion, transaction);
        }

        /// <summary>
        /// Shared helper for single statements: it returns true when at least one row was affected.
        /// Exceptions are logged and turned into false, so callers cannot tell an error apart from
        /// a statement that matched no rows.
        /// </summary>
        private bool Execute(string cSql, object param = null, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                return ((dbConexion ?? _DbConexion).Execute(cSql, param, transaction: transaction) > 0);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                return false;
            }
        }
    }
}
