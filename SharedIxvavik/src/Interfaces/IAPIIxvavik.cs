/*
 * Declares the calls to the Ixvavik API: login, user registration, a connection test, adding and
 * reading articles, reading sales and received orders, attaching an origin-system folio to an
 * order, and sending notifications. Most calls take a Config as well.
 */
using SharedIxvavik.Models;
using System;
using System.Collections.Generic;

namespace SharedIxvavik.Interfaces
{
    public interface IAPIIxvavik
    {
        TokenIxvavikAPI Login();
        ApiMeliUsuario Register(ApiMeliUsuario usuario);
        bool TestConexion(Empresa empresa);
        /// <summary>
        /// This overload takes an ArticuloSimple plus an erp string. The one below takes a full
        /// Articulo. Both leave descarga false and crearNoExistentes and autoAsignarBySKU true
        /// unless told otherwise.
        /// </summary>
        Articulo Add(ArticuloSimple art, Config config, string erp, bool descarga = false, bool crearNoExistentes = true, bool autoAsignarBySKU = true);
        Articulo Add(Articulo art, Config config, bool descarga = false, bool crearNoExistentes = true, bool autoAsignarBySKU = true);
        Articulo Get(Articulo art, Config config, bool descarga = false);
        Venta Get(Venta venta, Config config);
        List<Venta> GetOrdenesRecibidas(DateTime fechaInicial, Config config);
        /// <summary>
        /// ValidarFolio is optional and defaults to false.
        /// </summary>
        void POSTFolioSistemaOrigen(string ordenId, DocumentoFoliosOrigen document, Config config, bool ValidarFolio = false);
        void SendNotificacion(string tipo, string msg, int sucursalId, Config config);
    }
}
