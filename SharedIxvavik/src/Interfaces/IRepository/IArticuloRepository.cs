/*
 * Declares how Articulo records are stored and queried. Every query is scoped by sucursalId and
 * empresaId. Each method ends with an IDbConnection and an IDbTransaction that both default to
 * null, so a caller can pass its own connection and transaction through several calls. Add returns
 * a nullable int, and the updates and deletes return bool.
 */
using SharedIxvavik.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;

namespace SharedIxvavik.Interfaces.IRepository
{
    public interface IArticuloRepository
    {
        /// <summary>
        /// Without a search term this overload returns full Articulo objects. The overload below
        /// takes busqueda and returns ArticuloSimple instead. In both, limit and offset default to
        /// 0.
        /// </summary>
        List<Articulo> GetList(int sucursalId, int empresaId, int limit = 0, int offset = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        List<ArticuloSimple> GetList(int sucursalId, int empresaId, string busqueda, int limit = 0, int offset = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        /// <summary>
        /// fechaUpdate is an optional nullable date placed before the connection arguments. Results
        /// come back as ArticuloSimple, the same type that RestaurarDiferencias takes.
        /// </summary>
        List<ArticuloSimple> GetDiferencias(int sucursalId, int empresaId, int limit = 0, int offset = 0, DateTime? fechaUpdate = null, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        
        /// <summary>
        /// Takes the same busqueda, limit and offset as the filtered GetList, so a caller can pair
        /// a page with its total count.
        /// </summary>
        int GetCountFiltrado(int sucursalId, int empresaId, string busqueda, int limit = 0, int offset = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        Articulo GetByClave(string clave, int sucursalId, int empresaId, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        int? Add(Articulo art, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        bool Update(Articulo art, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        /// <summary>
        /// The status is a System.Net HttpStatusCode and is stored against the article id.
        /// </summary>
        bool UpdateStatusConexion(int id, HttpStatusCode status, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        bool UpdateIdArticuloMeli(int id, int idArticuloMeli, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        bool UpdateFechaSincronizacion(int id, DateTime fechaSincro, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        bool UpdateFechaActualizacion(int id, DateTime fechaUpdate, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        /// <summary>
        /// Takes an ArticuloSimple, the type GetDiferencias returns, rather than a full Articulo.
        /// </summary>
        bool RestaurarDiferencias(ArticuloSimple art, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        bool Delete(Articulo art, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        bool DeleteById(int id, IDbConnection dbConexion = null, IDbTransaction transaction = null);


    }
}
