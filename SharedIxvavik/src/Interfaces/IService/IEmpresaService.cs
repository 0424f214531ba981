/*
 * Declares the service for Empresa records: add, update, setting the sync date, lookup by API ids
 * or email, and listing with filters or in full.
 */
using SharedIxvavik.Models;
using System;
using System.Collections.Generic;
using System.Data;

namespace SharedIxvavik.Interfaces.IService
{
    public interface IEmpresaService
    {
        Empresa Add(Empresa empresa);
        Empresa Update(Empresa empresa, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        /// <summary>
        /// Unlike the repository method of the same name, this one takes the date as a separate
        /// fecha argument.
        /// </summary>
        bool UpdateFechaSincro(Empresa empresa, DateTime fecha, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        Empresa GetByEmpresaAPIId(int empresaId, int sucursalId, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        /// <summary>
        /// empresaId and sucursalId default to 0, so the lookup can be done by email alone.
        /// </summary>
        Empresa GetByEmail(string email, int empresaId = 0, int sucursalId = 0, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        List<Empresa> GetList(int? limit, int? offset, string busqueda, int? id, int? sucursalId, string nombre, IDbConnection dbConexion = null, IDbTransaction transaction = null);
        /// <summary>
        /// sincroniza_articulos is the last parameter, after the connection and transaction. A
        /// caller must name it or pass the two nulls first.
        /// </summary>
        List<Empresa> GetAll(IDbConnection dbConexion = null, IDbTransaction transaction = null, bool? sincroniza_articulos = null);

    }
}
