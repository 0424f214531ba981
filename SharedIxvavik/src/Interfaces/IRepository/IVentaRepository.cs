/*
 * Declares storage for sales in two shapes, Venta and VentaSimple. It offers add and update for
 * each shape, paged and filtered listing with a count, and single lookups by order id or folio.
 * All reads return VentaSimple.
 */
using SharedIxvavik.Models;
using System.Collections.Generic;
using System.Data;

namespace SharedIxvavik.Interfaces.IRepository
{
    public interface IVentaRepository
    {
        /// <summary>
        /// Both Add overloads return a nullable int. Both Update overloads return bool.
        /// </summary>
        int? Add(Venta venta, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        int? Add(VentaSimple venta, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        bool Update(Venta venta, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        bool Update(VentaSimple venta, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        List<VentaSimple> GetList(int sucursalId, int empresaId, int limit = 0, int offset = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        /// <summary>
        /// The filtered list and GetCountFiltrado take the same busqueda, limit and offset, so a
        /// page can be paired with its total count.
        /// </summary>
        List<VentaSimple> GetList(int sucursalId, int empresaId, string busqueda, int limit = 0, int offset = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        int GetCountFiltrado(int sucursalId, int empresaId, string busqueda, int limit = 0, int offset = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        /// <summary>
        /// Both single lookups are scoped by sucursalId and empresaId and return VentaSimple rather
        /// than the full Venta.
        /// </summary>
        VentaSimple GetByOrden(string ordenId, int sucursalId, int empresaId, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        VentaSimple GetByFolio(string folio, int sucursalId, int empresaId, IDbConnection dbConexion = null, IDbTransaction transaction = null);

    }
}
