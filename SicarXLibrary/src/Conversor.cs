using SharedIxvavik.Library;
using SharedIxvavik.Models;
using SicarX.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SicarX.Library
{
    /// <summary>
    /// Turns the ERP's answers into the shared models and a Venta into the ERP's sale. Company and
    /// branch come from the configs, which all carry empresa_id and sucursal_api_id.
    /// </summary>
    public class Conversor
    {
        private readonly List<Config> _configs;
        private readonly APISicarX _api;

        public Conversor(List<Config> configs, APISicarX api)
        {
            _configs = configs;
            _api = api;
        }

        private int EmpresaId => _configs.FirstOrDefault()?.empresa_id ?? 0;
        private int SucursalId => _configs.FirstOrDefault()?.sucursal_api_id ?? 0;

        public Lista_Precio ConvertPriceToPrecio(PriceList price)
        {
            if (price == null) return null;
            return new Lista_Precio { Clave = price.uuid, Nombre = price.name, Es_Principal = price.predetermined, Empresa_Id = EmpresaId, Sucursal_Id = SucursalId };
        }

        public List<Lista_Precio> ConvertPriceToPrecio(List<PriceList> prices)
        {
            return (prices ?? new List<PriceList>()).Select(ConvertPriceToPrecio).ToList();
        }

        public List<Almacen> ConvertAlmacenes(List<Warehouse> warehouses)
        {
            return (warehouses ?? new List<Warehouse>()).Select(w => new Almacen { Clave = w.id.ToString(), Nombre = w.name, Empresa_Id = EmpresaId, Sucursal_Id = SucursalId }).ToList();
        }

        public List<CajaCobro> ConvertCajasCobro(List<CashRegister> cashRegisters)
        {
            return (cashRegisters ?? new List<CashRegister>()).Select(c => new CajaCobro { Clave = c.uuid, Nombre = c.name, Estatus = c.status == 1 ? "A" : "I" }).ToList();
        }

        public List<FormaPago> ConvertFormasPago(List<PaymentOption> paymentOptions)
        {
            return (paymentOptions ?? new List<PaymentOption>()).Select(p => new FormaPago { Clave = p.paymentOptionId.ToString(), ClaveSAT = p.claveSat }).ToList();
        }

        public List<ClienteVM> ConvertAgent(List<Agent> agents)
        {
            return (agents ?? new List<Agent>()).Select(a => new ClienteVM { Clave_Cliente = a.uuid, No_Cliente = a.key.ToString(), Nombre = a.name, Alias = a.alias, Empresa_Id = EmpresaId, Sucursal_Id = SucursalId }).ToList();
        }

        /// <summary>
        /// A product read by uuid, priced from pricesForProducts in the list asked.
        /// </summary>
        public Articulo ConvertProductToArticulo(Product product, List<ProductPrices> prices, string almacen, string priceListId)
        {
            if (product == null) return null;
            var precios = prices?.FirstOrDefault(p => p.productUuid == product.uuid && (string.IsNullOrEmpty(priceListId) || p.priceListUuid == priceListId));
            return ConvertProductToArticulo(product, product.stock, GetPrecio(precios), almacen, priceListId);
        }

        /// <summary>
        /// A product read by SKU: its stock in the warehouse asked (all of them when none was) and
        /// its price in the list asked.
        /// </summary>
        public Articulo ConvertProductToArticulo(ProductForSku product, string almacen, string priceListId)
        {
            var existencias = (product.stockForSku ?? new List<StockForSku>()).Where(s => string.IsNullOrEmpty(almacen) || almacen == "0" || s.warehouseId.ToString() == almacen);
            var precios = product.pricesBySku?.FirstOrDefault(p => string.IsNullOrEmpty(priceListId) || p.priceListUuid == priceListId);
            return ConvertProductToArticulo(product.productForSku, product.stockForSku == null ? product.productForSku.stock : existencias.Sum(s => s.stock), GetPrecio(precios), almacen, priceListId);
        }

        /// <summary>
        /// A page of productList, whose prices are those of the list asked.
        /// </summary>
        public List<Articulo> ConvertProductToArticulo(List<Product> products, string almacen, string priceListId)
        {
            return (products ?? new List<Product>()).Select(p => ConvertProductToArticulo(p, p.stock, p.prices?.ElementAtOrDefault(NumeroPrecio - 1) ?? 0, almacen, priceListId)).ToList();
        }

        private Articulo ConvertProductToArticulo(Product product, decimal existencia, decimal precio, string almacen, string priceListId)
        {
            return new Articulo
            {
                empresa_api_id = EmpresaId, sucursal_api_id = SucursalId, Empresa_Id = EmpresaId, Sucursal_Id = SucursalId,
                Clave = product.uuid, Sku = product.sku, Nombre = product.description, Clave_Prod_Serv = product.claveSat ?? "",
                Existencias = (float)existencia, Precio_Base = (float)precio,
                ExistenciaPublicaciones = new List<ExistenciaPublicacion> { new ExistenciaPublicacion { empresa_api_id = EmpresaId, sucursal_api_id = SucursalId, Clave_Articulo = product.uuid, Clave_Almacen = almacen ?? "", Existencia = existencia } },
                PreciosPublicacion = new List<PrecioPublicacion> { new PrecioPublicacion { empresa_api_id = EmpresaId, sucursal_api_id = SucursalId, Clave_Articulo = product.uuid, Clave_Lista_Precio = priceListId ?? "", Precio = precio } }
            };
        }

        /// <summary>
        /// numero_precio_erp picks which of the ten prices is used; 1 when unset.
        /// </summary>
        private int NumeroPrecio => int.TryParse(Utils.GetValorTextByCfg(_configs, "numero_precio_erp"), out int numero) && numero >= 1 && numero <= 10 ? numero : 1;

        private decimal GetPrecio(ProductPrices precios)
        {
            if (precios == null) return 0;
            return new[] { precios.price1, precios.price2, precios.price3, precios.price4, precios.price5, precios.price6, precios.price7, precios.price8, precios.price9, precios.price10 }[NumeroPrecio - 1];
        }

        /// <summary>
        /// Reads the status as VentaRepository stores it: a letter or the whole word, in any case.
        /// </summary>
        public string GetStatus(Venta venta)
        {
            string estatus = (venta.Estatus ?? "").ToUpper();
            return new[] { "FACTURADA", "TERMINADA", "PENDIENTE", "CANCELADO" }.FirstOrDefault(p => p == estatus || p[0].ToString() == estatus) ?? venta.Estatus;
        }

        /// <summary>
        /// Builds the ERP's sale from the Venta's lines, payment and total, for the branch of
        /// BRANCH_ID and the signed-in user. The ERP client, cash register and price list, and the
        /// payment option when the Venta's has no match, come from the settings cliente_erp,
        /// caja_cobro_erp, lista_precio_erp and forma_pago_erp.
        /// </summary>
        public Sale ConvertVentaToSale(Venta venta)
        {
            DatosExtraVenta datos = _api.GetDatosExtraVenta();
            // The platform gives the SAT payment code; the ERP's option with that code is used.
            var formaPago = _api.GetFormasPago().FirstOrDefault(f => !string.IsNullOrEmpty(venta.Forma_De_Pago) && f.ClaveSAT == venta.Forma_De_Pago)?.Clave ?? Utils.GetValorTextByCfg(_configs, "forma_pago_erp");

            return new Sale
            {
                branchId = long.TryParse(Utils.GetValorTextByCfg(_configs, "BRANCH_ID"), out long branchId) ? branchId : 0,
                userUuid = _api.GetSelfUser().uuid,
                clientUuid = Utils.GetValorTextByCfg(_configs, "cliente_erp"),
                cashRegisterUuid = Utils.GetValorTextByCfg(_configs, "caja_cobro_erp"),
                priceListUuid = Utils.GetValorTextByCfg(_configs, "lista_precio_erp"),
                total = venta.Importe_Total,
                products = (venta.Venta_Detalles ?? new List<Venta_Detalle>()).Select(d => new SaleProduct
                {
                    productUuid = d.Clave_Articulo,
                    quantity = (decimal)d.Cantidad,
                    unitPrice = (decimal)d.Precio_Unitario,
                    discount = (decimal)d.Descuento_Total,
                    unitUuid = datos.unitList?.FirstOrDefault(u => u.claveSat == d.Clave_Unidad || u.uuid == d.Clave_Unidad)?.uuid,
                    taxes = datos.taxList?.Select(t => t.uuid).ToList()
                }).ToList(),
                payments = new List<SalePayment> { new SalePayment { paymentOptionId = int.TryParse(formaPago, out int opcion) ? opcion : 0, amount = venta.Importe_Total } }
            };
        }

        /// <summary>
        /// The folio rows CancelVenta later reads: the Venta's company, branch, id and folio, with
        /// the sale id as Erp_Id and its serie and folio as Erp_Folio.
        /// </summary>
        public List<DocumentoFoliosOrigen> ConvertSaleToDocumentoFolios(Venta venta, SaleRes sale)
        {
            return new List<DocumentoFoliosOrigen>
            {
                new DocumentoFoliosOrigen
                {
                    empresa_api_id = venta.Empresa_Id, sucursal_api_id = venta.Sucursal_Id, Ixvavik_Id = venta.Id ?? 0, Ixvavik_Folio = venta.Folio,
                    Erp_Id = sale.id.ToString(), Erp_Folio = $"{sale.serie}{sale.folio}", Documento = "VENTA"
                }
            };
        }
    }
}
