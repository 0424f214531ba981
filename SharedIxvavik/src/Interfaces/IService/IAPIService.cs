/*
 * Declares the service layer over the ERP and Ixvavik clients. It reads token configs, refreshes a
 * token, builds an IAPIIxvavik or an IAPIERP client, and reads ERP catalogs and articles for an
 * empresa and sucursal. It can also post a sale. Most calls take an erp string together with
 * empresaId and sucursalId.
 */
using SharedIxvavik.Models;
using System;
using System.Collections.Generic;
using System.Data;

namespace SharedIxvavik.Interfaces.IService
{
    public interface IAPIService
    {
        /// <summary>
        /// sucursalId defaults to 0. The result is a list of Config rather than Configuracion.
        /// </summary>
        List<Config> GetConfigTokenAPIIxvavik(int empresaId, int sucursalId = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        /// <summary>
        /// Takes an already built IAPIERP along with the erp name and the empresa and sucursal ids.
        /// </summary>
        void UpdateToken(IAPIERP apiERP, string erp, int empresaId, int sucursalId, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        IAPIIxvavik GetAPIIxvavik(int empresaId = 0, int sucursalId = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        /// <summary>
        /// There are two ways to get an ERP client: by erp, empresa and sucursal with an optional
        /// connection, or, in the overload below, from a Configuracion list the caller already
        /// holds.
        /// </summary>
        IAPIERP GetIAPIERP(string erp, int empresaId, int sucursalId, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        IAPIERP GetIAPIERP(string erp, List<Configuracion> configs);

        List<Almacen> GetAlmacenes(string erp, int empresaId, int sucursalId);
        List<Lista_Precio> GetListaPrecios(string erp, int empresaId, int sucursalId);
        Lista_Precio GetListaPrecioPrincipal(string erp, int empresaId, int sucursalId);
        List<CajaCobro> GetCajasCobro(string erp, int empresaId, int sucursalId);
        List<FormaPago> GetFormasPago(string erp, int empresaId, int sucursalId);

        List<ClienteVM> GetClientes(string erp, int empresaId, int sucursalId);
        /// <summary>
        /// Four overloads follow. The first two take ids and an erp name: one has crearNoExistentes
        /// and isTask flags, the other has paging and connection arguments. The last two work on an
        /// IAPIERP the caller passes in, over either a list of Almacen or one almacen string.
        /// </summary>
        List<Articulo> GetArticulos(int empresaId, int sucursalId, string erp, string almacen = "", bool crearNoExistentes = false, bool isTask = false, DateTime? date = null);
        List<Articulo> GetArticulos(int empresaId, int sucursalId, string erp, string almacen = "", DateTime? date = null, int limit = 0, int offset = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        List<Articulo> GetArticulos(IAPIERP apiERP, string erp, List<Almacen> almacenes, DateTime? date = null, int limit = 0, int offset = 0);
        List<Articulo> GetArticulos(IAPIERP apiERP, string almacen, DateTime? date = null, int limit = 0, int offset = 0);
        Articulo GetArticuloBySKU(int empresaId, int sucursalId, string erp, string sku, string almacen = "");
        Articulo GetArticuloByClave(int empresaId, int sucursalId, string erp, string clave, string almacen = "");

        /// <summary>
        /// Has the same return type as IAPIERP.PostVenta. It adds erp, empresaId and sucursalId so
        /// the caller does not need to hold a client.
        /// </summary>
        List<DocumentoFoliosOrigen> PostVenta(Venta venta, string erp, int empresaId, int sucursalId);
    }
}
