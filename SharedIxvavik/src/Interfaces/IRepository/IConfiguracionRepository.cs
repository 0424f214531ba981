/*
 * Declares storage for Configuracion rows, each tied to an empresa and a sucursal. It offers a
 * filtered list, lookups by id or API id, add, update, and deletes by object, id or sucursal.
 */
using SharedIxvavik.Models;
using System.Collections.Generic;
using System.Data;

namespace SharedIxvavik.Interfaces.IRepository
{
    public interface IConfiguracionRepository
    {
        /// <summary>
        /// Every filter is nullable or a string, and all of them come before the optional
        /// connection and transaction.
        /// </summary>
        List<Configuracion> Get(int? limit, int? offset, string busqueda, int? empresaId, int? sucursalId, string nombre, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        Configuracion GetById(int id, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        /// <summary>
        /// nombre is the last parameter, after the connection and transaction. A caller that wants
        /// only nombre must name it or pass the two nulls first.
        /// </summary>
        List<Configuracion> GetByApiId(int id, int sucursalId, IDbConnection dbConexion = null, IDbTransaction transaction = null, string nombre = "");

        int? Add(Configuracion configuracion, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        bool Update(Configuracion configuracion, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        bool Delete(Configuracion configuracion, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        bool DeleteById(int id, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        /// <summary>
        /// Needs both empresaId and sucursalId to pick the rows to delete.
        /// </summary>
        bool DeleteBySucursal(int empresaId, int sucursalId, IDbConnection dbConexion = null, IDbTransaction transaction = null);

    }
}
