/*
 * Declares the calls an ERP client offers: reading its configuration, logging in, reading price
 * lists, warehouses, cash registers, payment forms, customers and articles, and posting a sale.
 * Posting a sale returns a list of DocumentoFoliosOrigen.
 */
using SharedIxvavik.Models;
using System;
using System.Collections.Generic;

namespace SharedIxvavik.Interfaces
{
    public interface IAPIERP
    {
        List<Config> GetConfigs();
        string Login(string email, string password, int branchId = 0);
        Lista_Precio GetPrecioPrincipal();
        List<Lista_Precio> GetListaDePrecios();
        List<Almacen> GetAlmacenes();
        List<CajaCobro> GetCajasCobro();
        List<FormaPago> GetFormasPago();
        List<ClienteVM> GetClientes();
        /// <summary>
        /// Articles are read in pages. limit defaults to 25, offset to 0 and date to null, and
        /// almacen defaults to the string "0".
        /// </summary>
        List<Articulo> GetArticulos(string almacen = "0", DateTime? date = null, int limit = 25, int offset = 0);
        Articulo GetArticuloByClave(string clave, string almacen = "0");
        Articulo GetArticuloBySKU(string sku, string almacen = "0");
        List<DocumentoFoliosOrigen> PostVenta(Venta venta);
    }
}
