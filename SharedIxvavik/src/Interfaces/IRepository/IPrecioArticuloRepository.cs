/*
 * Declares storage for PrecioPublicacion rows, looked up by article key within a sucursal and
 * empresa. It offers add, update, a sync-date update, and deletes by object or id.
 */
using SharedIxvavik.Models;
using System;
using System.Collections.Generic;
using System.Data;

namespace SharedIxvavik.Interfaces.IRepository
{
    public interface IPrecioArticuloRepository
    {
        /// <summary>
        /// Without a price-list key this returns every matching row as a list. The overload below
        /// adds claveListaPrecio and returns one row.
        /// </summary>
        List<PrecioPublicacion> GetByClaveArticulo(string claveArticulo, int sucursalId, int empresaId, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        PrecioPublicacion GetByClaveArticulo(string claveArticulo, string claveListaPrecio, int sucursalId, int empresaId, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        int? Add(PrecioPublicacion item, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        bool Update(PrecioPublicacion item, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        /// <summary>
        /// Changes only the sync date of the row with the given id.
        /// </summary>
        bool UpdateFechaSincronizacion(int id, DateTime fechaSincro, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        bool Delete(PrecioPublicacion item, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        bool DeleteById(int id, IDbConnection dbConexion = null, IDbTransaction transaction = null);

    }
}
