/*
 * Declares the service for configuration entries: storing an ERP login, adding entries singly or
 * in bulk, updating, listing, and lookup or deletion by empresa and sucursal.
 */
using SharedIxvavik.Models;
using System.Collections.Generic;
using System.Data;

namespace SharedIxvavik.Interfaces.IService
{
    public interface IConfiguracionService
    {
        void AddLogin(LoginERP login);

        /// <summary>
        /// The bulk Add takes a list and returns a list. The single Add takes and returns one
        /// Configuracion.
        /// </summary>
        List<Configuracion> Add(List<Configuracion> configuraciones);
        Configuracion Add(Configuracion configuracion);
        Configuracion Update(Configuracion configuracion, IDbConnection dbConexion = null, IDbTransaction transaction = null);

        List<Configuracion> GetList(int? limit, int? offset, string busqueda, int? empresaId, int? sucursalId, string nombre);
        List<Configuracion> GetAll();
        /// <summary>
        /// nombre is optional and comes before the optional connection and transaction.
        /// </summary>
        List<Configuracion> GetByEmpresaAPIId(int empresaId, int sucursalId, string nombre = "", IDbConnection dbConexion = null, IDbTransaction transaction = null);
        bool DeleteBySucursal(int empresaId, int sucursalId);

    }
}
