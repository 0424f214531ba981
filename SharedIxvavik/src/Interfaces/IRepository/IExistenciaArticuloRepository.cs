/*
 * Declares storage for ExistenciaPublicacion rows, looked up by article key within a sucursal and
 * empresa. It offers add, update, a sync-date update, and deletes by object or id.
 */
using SharedIxvavik.Models;
using System;
using System.Collections.Generic;
using System.Data;

namespace SharedIxvavik.Interfaces.IRepository
{
    public interface IExistenciaArticuloRepository
    {
        /// <summary>
        /// Without a warehouse key this returns every matching row as a list. The overload below
        /// adds claveAlmacen and returns one row.
        /// </summary>
        List<ExistenciaPublicacion> GetByClaveArticulo(string claveArticulo, int sucursalId, int empresaId, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        ExistenciaPublicacion GetByClaveArticulo(string claveArticulo, string claveAlmacen, int sucursalId, int empresaId, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        int? Add(ExistenciaPublicacion item, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        bool Update(ExistenciaPublicacion item, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        /// <summary>
        /// Changes only the sync date of the row with the given id.
        /// </summary>
        bool UpdateFechaSincronizacion(int id, DateTime fechaSincro, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        bool Delete(ExistenciaPublicacion item, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        bool DeleteById(int id, IDbConnection dbConexion = null, IDbTransaction transaction = null);

    }
}
