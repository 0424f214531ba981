/*
 * Declares storage for Empresa records. It offers filtered listing, several single-record lookups,
 * add, update, an update for the sync date alone, and deletes. Each method also takes an optional
 * connection and transaction.
 */
using SharedIxvavik.Models;
using System.Collections.Generic;
using System.Data;

namespace SharedIxvavik.Interfaces.IRepository
{
    public interface IEmpresaRepository
    {
        /// <summary>
        /// sincroniza_articulos is an extra nullable filter that defaults to null. It sits before
        /// the connection arguments.
        /// </summary>
        List<Empresa> Get(int? limit, int? offset, string busqueda, int? id, int? sucursalId, string nombre, bool? sincroniza_articulos = null, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        Empresa GetById(int id, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        /// <summary>
        /// Takes both the API id and sucursalId and returns one Empresa. GetListByApiId takes only
        /// the id and returns a list.
        /// </summary>
        Empresa GetByApiId(int id, int sucursalId, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        /// <summary>
        /// empresaId and sucursalId default to 0, so a caller can look up by email alone.
        /// </summary>
        Empresa GetByEmail(string email, int empresaId = 0, int sucursalId = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        List<Empresa> GetListByApiId(int id, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        Empresa GetByName(string nombre, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        int? Add(Empresa empresa, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        bool Update(Empresa empresa, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        bool UpdateFechaSincro(Empresa empresa, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        bool Delete(Empresa empresa, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        bool DeleteById(int id, IDbConnection dbConexion = null, IDbTransaction transaction = null);
    }
}
