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
    /// Repository for per-branch settings in the configuraciones table. A setting is identified by
    /// company, branch and name.
    /// </summary>
    public class ConfiguracionRepository : IConfiguracionRepository
    {
        public IDbConnection _DbConexion { get; set; }

        /// <summary>
        /// The connection comes from the shared DBContext for this configuration. The global
        /// dialect is set on every construction.
        /// </summary>
        public ConfiguracionRepository(DBConfig cfgBD)
        {
            _DbConexion = DBContext.GetInstance().GetConnection(cfgBD);
            Repo.SetDialect(Repo.Dialect.Firebird);
        }

        /// <summary>
        /// Uses a connection supplied by the caller.
        /// </summary>
        public ConfiguracionRepository(IDbConnection dbConnection)
        {
            _DbConexion = dbConnection;
            Repo.SetDialect(Repo.Dialect.Firebird); 
        }


        /// <summary>
        /// Obtiene la lista de Configuracions
        /// </summary>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns>Lista de Configuracions</returns>
        public List<Configuracion> Get(int? limit, int? offset, string busqueda, int? empresaId, int? sucursalId, string nombre, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // The same placeholder order rule as in the empresas query applies: the first
                // filter present gets WHERE and the rest get AND.
                string query = "SELECT * FROM configuraciones [ID][SUCURSAL][NOMBRE][BUSQUEDA][LIMIT][OFFSET]";

                query = !empresaId.HasValue ? query.Replace("[ID]", "") : query.Replace("[ID]", string.Format("WHERE empresa_api_id = {0}", empresaId));
                query = !sucursalId.HasValue ? query.Replace("[SUCURSAL]", "") : query.Replace("[SUCURSAL]", string.Format("{0} sucursal_api_id = {1}", (query.Contains("WHERE") ? " AND " : "WHERE "), sucursalId));
                query = string.IsNullOrEmpty(nombre) ? query.Replace("[NOMBRE]", "") : query.Replace("[NOMBRE]", (query.Contains("WHERE") ? " AND " : "WHERE ") + " UPPER(nombre) = @nombre");
                // Here busqueda only searches the name, and the parameter already holds the
                // wrapped LIKE pattern.
                query = string.IsNullOrEmpty(busqueda) ? query.Replace("[BUSQUEDA]", "") : query.Replace("[BUSQUEDA]", (query.Contains("WHERE") ? " AND " : "WHERE ") + " UPPER(nombre) LIKE @busqueda");
                query = !limit.HasValue ? query.Replace("[LIMIT]", "").Replace("[OFFSET]", "") : query.Replace("[LIMIT]", string.Format(" LIMIT {0}", limit));
                query = !offset.HasValue ? query.Replace("[OFFSET]", "") : query.Replace("[OFFSET]", string.Format(" OFFSET {0}", offset));

                // For example, busqueda "iva" becomes "%IVA%".
                var parametros = new { nombre = nombre?.ToUpper(), busqueda = "%" + busqueda?.ToUpper() + "%" };

                return (dbConexion ?? _DbConexion).Query<Configuracion>(query, parametros, transaction: transaction).ToList();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }
            return null;
        }

        /// <summary>
        /// Obtiene un Configuracion por su Id
        /// </summary>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns>Configuracion en cuestion</returns>
        public Configuracion GetById(int id, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                string query = string.Format("SELECT * FROM configuraciones WHERE id = {0}", id);

                return (dbConexion ?? _DbConexion).Query<Configuracion>(query, transaction: transaction).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }
            return null;
        }

        /// <summary>
        /// Obtiene las configuraciones por su empresa y sucursal
        /// </summary>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns>Lista de configuraciones en cuestion</returns>
        public List<Configuracion> GetByApiId(int id, int sucursalId, IDbConnection dbConexion = null, IDbTransaction transaction = null, string nombre="")
        {
            try
            {
                // An empty nombre returns all settings of the branch. A non-empty one matches the
                // name case-insensitively.
                string query = string.Format("SELECT * FROM configuraciones WHERE empresa_api_id = {0} and sucursal_api_id = {1}[NOMBRE]", id, sucursalId);

                query = !string.IsNullOrEmpty(nombre) ? query.Replace("[NOMBRE]", " and upper(nombre) = @nombre") : query.Replace("[NOMBRE]", "");
                return (dbConexion ?? _DbConexion).Query<Configuracion>(query, new { nombre = nombre?.ToUpper() }, transaction: transaction).ToList();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Agrega un Configuracion a la base de datos
        /// </summary>
        /// <param name="Configuracion"> Configuracion a agregar </param>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns> id del nuevo Configuracion </returns>
        public int? Add(Configuracion configuracion, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // Add is an upsert keyed by company, branch and name. Only the first match is used
                // if the name repeats.
                Configuracion configEncontrada = GetByApiId(configuracion.empresa_api_id, configuracion.sucursal_api_id, dbConexion, transaction, configuracion.nombre).FirstOrDefault();
                if (configEncontrada == null) // Si es nuevo agregarlo, de lo contrario actualizarlo
                    return (dbConexion ?? _DbConexion).Insert(configuracion, transaction);
                else
                {
                    configuracion.Id = configEncontrada.Id; // setear el id de la empresa para que actualice
                    // When the update touches no row, Add throws instead of returning null.
                    if (Update(configuracion, dbConexion, transaction))
                        return configEncontrada.Id;
                    else
                        throw new Exception(string.Format("Error, la configuraciones {0} con la empresa_api_id {1} ya existe", configuracion.nombre, configuracion.empresa_api_id));
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                // Only the message is passed on; the original exception is only in the log.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Actualiza un Configuracion en la base de datos
        /// </summary>
        /// <param name="Configuracion"> Configuracion a actualizar </param>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns></returns>
        public bool Update(Configuracion configuracion, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // An Id of null or 0 is resolved by company, branch and name. The method throws
                // when no such setting exists.
                if (configuracion.Id == null || configuracion.Id == 0) // buscar el id de la empresa si no lo tienen y no existe arrojar error
                {
                    Configuracion configEncontrada = GetByApiId(configuracion.empresa_api_id, configuracion.sucursal_api_id, dbConexion, transaction, configuracion.nombre).FirstOrDefault();
                    if (configEncontrada == null)
                        throw new Exception(string.Format("No se encontro ninguna configuracion con el id {0}", configuracion.empresa_api_id));

                    configuracion.Id = configEncontrada.Id;
                }

                return (dbConexion ?? _DbConexion).Update(configuracion, transaction) > 0;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Elimina un Configuracion en la base de datos
        /// </summary>
        /// <param name="Configuracion"> Configuracion a eliminar </param>
        /// <param name="dbConexion">Conexion opcional si requiere una diferente a la configuracion default del DBContext</param>
        /// <param name="transaction">Transaccion opcional</param>
        /// <returns>Bool si se pudo eliminar el registro</returns>
        public bool Delete(Configuracion configuracion, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                // Returns false on failure instead of throwing.
                return (dbConexion ?? _DbConexion).Delete(configuracion, transaction) > 0;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }

            return false;
        }

        public bool DeleteById(int id, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                return (dbConexion ?? _DbConexion).Execute(string.Format("DELETE FROM configuraciones WHERE id = {0}", id), null, transaction) > 0;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }

            return false;
        }

        /// <summary>
        /// Removes every setting of one branch in a single statement. Returns false when the branch
        /// had none.
        /// </summary>
        public bool DeleteBySucursal(int empresaId, int sucursalId, IDbConnection dbConexion = null, IDbTransaction transaction = null)
        {
            try
            {
                return (dbConexion ?? _DbConexion).Execute(string.Format("DELETE FROM configuraciones WHERE empresa_api_id = {0} and sucursal_api_id = {1}", empresaId, sucursalId), null, transaction) > 0;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }

            return false;
        }

    }

}
