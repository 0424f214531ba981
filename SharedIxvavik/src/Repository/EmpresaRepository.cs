using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Dapper;
using SharedIxvavik.Models;
using SharedIxvavik.Interfaces.IRepository;
using SharedIxvavik.Library;
using Serilog;

namespace SharedIxvavik.Repository
{
    /// <summary>
    /// Repository for the empresas table. A row is identified either by its local id or by the pair
    /// empresa_api_id and sucursal_api_id.
    /// </summary>
    public class EmpresaRepository : IEmpresaRepository
    {
        public IDbConnection _DbConexion { get; set; }

        /// <summary>
        /// The connection comes from the shared DBContext for this configuration. The global
        /// dialect is set on every construction.
        /// </summary>
        public EmpresaRepository(DBConfig cfgBD)
        {
            _DbConexion = DBContext.GetInstance().GetConnection(cfgBD);
            Repo.SetDialect(Repo.Dialect.Firebird);
        }

        /// <summary>
        /// Uses a connection supplied by the caller.
        /// </summary>
        public EmpresaRepository(IDbConnection dbConnection)
        {
            _DbConexion = dbConnection;
            Repo.SetDialect(Repo.Dialect.Firebird); 
        }


        /// <summary>
        /// Obtiene la lista de empresas
        /// </summary>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns>Lista de empresas</returns>
        public List<Empresa> Get(int? limit, int? offset, string busqueda, int? id, int? sucursalId, string nombre, bool? sincroniza_articulos = null, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // The placeholders are replaced left to right. Each filter checks whether WHERE is
                // already present, so the first filter that is supplied gets WHERE and later ones
                // get AND. For example, id null, sucursalId 3 and nombre "x" give "WHERE
                // sucursal_api_id = 3 AND UPPER(nombre) = @nombre". Reordering the replacements
                // breaks this.
                string query = "SELECT * FROM empresas [ID][SUCURSAL][NOMBRE][BUSQUEDA][SINCRONIZAR_ARTICULOS][LIMIT][OFFSET]";

                query = !id.HasValue ? query.Replace("[ID]", "") : query.Replace("[ID]", string.Format("WHERE empresa_api_id = {0}", id));
                query = !sucursalId.HasValue ? query.Replace("[SUCURSAL]", "") : query.Replace("[SUCURSAL]", string.Format("{0} sucursal_api_id = {1}", (query.Contains("WHERE") ? " AND " : "WHERE "), sucursalId));
                query = string.IsNullOrEmpty(nombre) ? query.Replace("[NOMBRE]", "") : query.Replace("[NOMBRE]", (query.Contains("WHERE") ? " AND " : "WHERE ") + " UPPER(nombre) = @nombre");
                query = string.IsNullOrEmpty(busqueda) ? query.Replace("[BUSQUEDA]", "") : query.Replace("[BUSQUEDA]", (query.Contains("WHERE") ? " AND " : "WHERE ") + " (" + GetBusqueda() + ")");
                query = !sincroniza_articulos.HasValue ? query.Replace("[SINCRONIZAR_ARTICULOS]", "") : query.Replace("[SINCRONIZAR_ARTICULOS]", string.Format("{0} sincroniza_articulos = {1}", (query.Contains("WHERE") ? " AND " : "WHERE "), sincroniza_articulos.Value));
                // With no limit, the OFFSET placeholder is removed as well, so offset only applies
                // together with limit.
                query = !limit.HasValue ? query.Replace("[LIMIT]", "").Replace("[OFFSET]", "") : query.Replace("[LIMIT]", string.Format(" LIMIT {0}", limit));
                query = !offset.HasValue ? query.Replace("[OFFSET]", "") : query.Replace("[OFFSET]", string.Format(" OFFSET {0}", offset));

                // nombre is uppercased to match UPPER(nombre). The search term goes as a number
                // for the api id comparison (null when it is not one), and wrapped for LIKE, so
                // "ab" becomes "%AB%".
                var parametros = new { nombre = nombre?.ToUpper(), busqueda = int.TryParse(busqueda, out int busquedaId) ? busquedaId : (int?)null, busquedaLike = "%" + busqueda?.ToUpper() + "%" };

                // An empty list means no matches. A null return comes only from a failure logged
                // below.
                return (dbConexion ?? _DbConexion).Query<Empresa>(query, parametros, transaction: transaction).ToList();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }
            return null;
        }

        /// <summary>
        /// Obtiene una empresa por su Id
        /// </summary>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns>Empresa en cuestion</returns>
        public Empresa GetById(int id, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // Looks up by the local primary key, not by the platform's company id.
                string query = string.Format("SELECT * FROM empresas WHERE id = {0}", id);

                return (dbConexion ?? _DbConexion).Query<Empresa>(query, transaction: transaction).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }
            return null;
        }

        /// <summary>
        /// Obtiene una empresa por su Id
        /// </summary>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns>Empresa en cuestion</returns>
        public Empresa GetByApiId(int id, int sucursalId, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // One company can have several rows, one per branch, so both ids are needed to
                // select a single row.
                string query = string.Format("SELECT * FROM empresas WHERE empresa_api_id = {0} and sucursal_api_id = {1}", id, sucursalId);

                return (dbConexion ?? _DbConexion).Query<Empresa>(query, transaction: transaction).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Obtiene una empresa por su email
        /// </summary>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns>Empresa en cuestion</returns>
        public Empresa GetByEmail(string email, int empresaId = 0, int sucursalId = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            // A value of 0 for empresaId or sucursalId, or an empty email, leaves that filter out.
            // With no filters the result is the first row of the table.
            try
            {
                string query = "SELECT * FROM empresas [ID][SUCURSAL][EMAIL]";
                query = empresaId == 0 ? query.Replace("[ID]", "") : query.Replace("[ID]", string.Format("WHERE empresa_api_id = {0}", empresaId));
                query = sucursalId == 0 ? query.Replace("[SUCURSAL]", "") : query.Replace("[SUCURSAL]", string.Format("{0} sucursal_api_id = {1}", (query.Contains("WHERE") ? " AND " : "WHERE "), sucursalId));
                // The email is compared case-insensitively against the usuario column.
                query = string.IsNullOrEmpty(email) ? query.Replace("[EMAIL]", "") : query.Replace("[EMAIL]", (query.Contains("WHERE") ? " AND " : "WHERE ") + " UPPER(usuario) = @email");

                return (dbConexion ?? _DbConexion).Query<Empresa>(query, new { email = email?.ToUpper() }, transaction: transaction).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }
            return null;
        }

        /// <summary>
        /// Returns every branch row for one platform company.
        /// </summary>
        public List<Empresa> GetListByApiId(int id, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                string query = string.Format("SELECT * FROM empresas WHERE empresa_api_id = {0}", id);

                return (dbConexion ?? _DbConexion).Query<Empresa>(query, transaction: transaction).ToList();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }
            return null;
        }

        /// <summary>
        /// Obtiene una empresa por su nombre
        /// </summary>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns>Empresa en cuestion</returns>
        public Empresa GetByName(string nombre, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // This comparison is exact and case-sensitive, unlike the nombre filter in Get.
                string query = @"SELECT * FROM empresas WHERE nombre = @nombre";

                return (dbConexion ?? _DbConexion).Query<Empresa>(query, new { nombre }, transaction: transaction).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }
            return null;
        }


        /// <summary>
        /// Agrega una empresa a la base de datos
        /// </summary>
        /// <param name="empresa"> Empresa a agregar </param>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns> id de la nueva empresa </returns>
        public int? Add(Empresa empresa, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // Unlike the other repositories, Add is not an upsert. An existing company and
                // branch pair causes an exception.
                Empresa empresaEncontrada = GetByApiId(empresa.empresa_api_id, empresa.sucursal_api_id, dbConexion, transaction);
                if (empresaEncontrada == null) // Si es nuevo agregarlo, de lo contrario actualizarlo
                    return (dbConexion ?? _DbConexion).Insert(empresa, transaction);
                else
                    throw new Exception(string.Format("Error, la empresa {0} con la empresa_api_id {1} ya existe", empresa.nombre, empresa.empresa_api_id));
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                // Only the message is passed on; the original exception is only in the log.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Actualiza una empresa en la base de datos
        /// </summary>
        /// <param name="empresa"> Empresa a actualizar </param>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns></returns>
        public bool Update(Empresa empresa, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // An Id of null or 0 is resolved through empresa_api_id and sucursal_api_id. The
                // method throws when that pair has no row.
                if (empresa.Id == null || empresa.Id == 0) // buscar el id de la empresa si no lo tienen y no existe arrojar error
                {
                    Empresa empresaEncontrada = GetByApiId(empresa.empresa_api_id, empresa.sucursal_api_id, dbConexion, transaction);
                    if (empresaEncontrada == null)
                        throw new Exception(string.Format("No se encontro ninguna empresa con el id {0}", empresa.empresa_api_id));

                    empresa.Id = empresaEncontrada.Id;
                }

                return (dbConexion ?? _DbConexion).Update(empresa, transaction) > 0;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Actualiza la fecha de la ultima sincronizacion de la venta
        /// </summary>
        /// <param name="empresa"> Empresa a actualizar </param>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns></returns>
        public bool UpdateFechaSincro(Empresa empresa, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                if (empresa.Id == null || empresa.Id == 0) // buscar el id de la empresa si no lo tienen y no existe arrojar error
                {
                    Empresa empresaEncontrada = GetByApiId(empresa.empresa_api_id, empresa.sucursal_api_id, dbConexion, transaction);
                    if (empresaEncontrada == null)
                        throw new Exception(string.Format("No se encontro ninguna empresa con el id {0}", empresa.empresa_api_id));

                    empresa.Id = empresaEncontrada.Id;
                }

                // Only fecha_ultima_sincro is written. Both parameters are read from properties of
                // the entity.
                string query = @"UPDATE empresas SET fecha_ultima_sincro = @fecha_ultima_sincro WHERE id = @id;";
                return (dbConexion ?? _DbConexion).Execute(query, empresa, transaction) > 0;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Elimina una empresa en la base de datos
        /// </summary>
        /// <param name="empresa"> Empresa a eliminar </param>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns>Bool si se pudo eliminar el registro</returns>
        public bool Delete(Empresa empresa, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // Delete returns false on failure instead of throwing, unlike Add and Update.
                return (dbConexion ?? _DbConexion).Delete(empresa, transaction) > 0;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }

            return false;
        }

        /// <summary>
        /// Deletes by the local id. Returns false both when no row matched and when the statement
        /// failed.
        /// </summary>
        public bool DeleteById(int id, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                return (dbConexion ?? _DbConexion).Execute(string.Format("DELETE FROM empresas WHERE id = {0}", id), null, transaction) > 0;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }

            return false;
        }

        private string GetBusqueda()
        {
            return "empresa_api_id = @busqueda OR UPPER(nombre) LIKE @busquedaLike";
        }

    }

}
