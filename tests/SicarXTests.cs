using Microsoft.IdentityModel.Tokens;
using SharedIxvavik.Library;
using SharedIxvavik.Models;
using SharedIxvavik.Repository;
using SicarX.Library;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// APISicarX como lo arma quien lo usa, contra el sustituto de la nube de SicarX.
    /// </summary>
    public class SicarXTests
    {
        /// <summary>
        /// Extra pairs are added after the defaults. A pair with a null value is skipped, so
        /// passing null adds nothing.
        /// </summary>
        private static List<Config> Configs(params (string nombre, string valor)[] extra)
        {
            var cfgs = new List<Config>();
            foreach (var (nombre, valor) in new[] { ("EMAIL", "demo@sicarx.test"), ("PASSWORD", "demo123"), ("BRANCH_ID", "1"), ("URL_API", Ajustes.SicarX), ("URL_LOGIN", Ajustes.SicarX + "/login/v1") }.Concat(extra))
                if (valor != null) cfgs.Add(new Config { empresa_id = 7, sucursal_api_id = 3, nombre = nombre, valor = valor });
            return cfgs;
        }

        [Fact]
        public void Login()
        {
            var api = new APISicarX(Configs());
            // The password is sent as the SHA-512 hex of the plain text. The last argument is the
            // branch.
            string token = api.Login("demo@sicarx.test", Utils.CalcularSHA512("demo123"), 1);
            // Reads the JWT without validating it, only to check that its expiry is still ahead.
            Assert.True(new JwtSecurityTokenHandler().ReadJwtToken(token).ValidTo > DateTime.UtcNow);
            Assert.Contains("incorrectos", Assert.ThrowsAny<Exception>(() => api.Login("demo@sicarx.test", Utils.CalcularSHA512("mala"), 1)).Message);
        }

        [Fact]
        public void RenuevaElTokenSoloSiFaltaOVencio()
        {
            var sinToken = Configs();
            // With no ACCESS_TOKEN in the list, the call logs in first and stores the token in the
            // list.
            new APISicarX(sinToken).GetPrecioPrincipal();
            Assert.Equal("S", Utils.GetValorTextByCfg(sinToken, "UPDATE_TOKEN"));
            string token = Utils.GetValorTextByCfg(sinToken, "ACCESS_TOKEN");

            // An unsigned JWT that expired five minutes ago. Its notBefore comes before its expiry
            // so the handler accepts it.
            string vencido = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(expires: DateTime.UtcNow.AddMinutes(-5), notBefore: DateTime.UtcNow.AddMinutes(-10)));
            var conVencido = Configs(("ACCESS_TOKEN", vencido));
            new APISicarX(conVencido).GetListaDePrecios();
            Assert.Equal("S", Utils.GetValorTextByCfg(conVencido, "UPDATE_TOKEN"));
            // The expired token was replaced, and UPDATE_TOKEN marks the change.
            Assert.NotEqual(vencido, Utils.GetValorTextByCfg(conVencido, "ACCESS_TOKEN"));

            // Reuses the token obtained above, which is still valid.
            var conVigente = Configs(("ACCESS_TOKEN", token));
            new APISicarX(conVigente).GetListaDePrecios();
            // A valid token is kept. UPDATE_TOKEN is never set, so it reads as an empty string.
            Assert.Equal(("", token), (Utils.GetValorTextByCfg(conVigente, "UPDATE_TOKEN"), Utils.GetValorTextByCfg(conVigente, "ACCESS_TOKEN")));
        }

        [Fact]
        public void Catalogos()
        {
            var api = new APISicarX(Configs());
            var principal = api.GetPrecioPrincipal();
            // The principal price list carries company 7 and sucursal 3 from the config rows.
            Assert.Equal(("lp-general", true, 7, 3), (principal.Clave, principal.Es_Principal, principal.Empresa_Id, principal.Sucursal_Id));
            Assert.Equal(new[] { "General", "Mayoreo" }, api.GetListaDePrecios().Select(l => l.Nombre));
            Assert.Equal(new[] { "1:Principal", "2:Bodega" }, api.GetAlmacenes().Select(a => a.Clave + ":" + a.Nombre));
            Assert.Equal(new[] { "cj-1:A", "cj-2:I" }, api.GetCajasCobro().Select(c => c.Clave + ":" + c.Estatus));
            Assert.Equal(new[] { "1:01", "4:04" }, api.GetFormasPago().Select(f => f.Clave + ":" + f.ClaveSAT));
            Assert.Equal("Cliente 007", api.GetAgent("ag-007").name);
            var extra = api.GetDatosExtraVenta();
            Assert.Equal((2, "tx-iva"), (extra.unitList.Count, extra.taxList.Single().uuid));
            Assert.Equal("us-1", api.GetSelfUser().uuid);

            // Los clientes llegan de todas las paginas de 100.
            var clientes = api.GetClientes();
            Assert.Equal(105, clientes.Count);
            // The last client shows how fields map: the uuid "ag-105" becomes Clave_Cliente, with
            // No_Cliente "105" and Alias "C105".
            Assert.Equal(("ag-105", "105", "C105"), (clientes.Last().Clave_Cliente, clientes.Last().No_Cliente, clientes.Last().Alias));
        }

        [Fact]
        public void ErrorDeGraphQLLlegaComoExcepcion()
        {
            // A GraphQL error's text comes through in the exception message.
            Assert.Contains("No existe el agente ag-999", Assert.ThrowsAny<Exception>(() => new APISicarX(Configs()).GetAgent("ag-999")).Message);
        }

        [Fact]
        public void Articulos()
        {
            var api = new APISicarX(Configs());
            var martillo = api.GetArticuloByClave("pr-martillo", "2");
            Assert.Equal(("MART-01", "Martillo de una", "27111600", 5f, 150f), (martillo.Sku, martillo.Nombre, martillo.Clave_Prod_Serv, martillo.Existencias, martillo.Precio_Base));
            var porSku = api.GetArticuloBySKU("MART-01", "1");
            Assert.Equal(("pr-martillo", 10f, 150f), (porSku.Clave, porSku.Existencias, porSku.Precio_Base));

            var detalles = api.GetProductDetails("pr-kit");
            Assert.Equal(new[] { "pr-martillo", "pr-clavos" }, detalles.mixerDetails.products.Select(p => p.product.uuid));
            Assert.Equal(2, detalles.mixers.mixers.Single(m => m.productId == "pr-clavos").quantity);

            // La lista y el numero de precio salen de lista_precio_erp y numero_precio_erp.
            var mayoreo = new APISicarX(Configs(("lista_precio_erp", "lp-mayoreo"), ("numero_precio_erp", "2")));
            // With list lp-mayoreo and price number 2, the martillo is priced 110 instead of 150.
            Assert.Equal(110f, mayoreo.GetArticuloByClave("pr-martillo").Precio_Base);
            var pagina = mayoreo.GetArticulos("1", limit: 2);
            Assert.Equal(new[] { "pr-martillo", "pr-clavos" }, pagina.Select(a => a.Clave));
            Assert.Equal(27f, pagina[1].Precio_Base);
            // The offset counts pages of the limit: limit 2 with offset 1 skips two articles and
            // leaves pr-kit. Offset 2 leaves nothing.
            Assert.Equal("pr-kit", mayoreo.GetArticulos("1", limit: 2, offset: 1).Single().Clave);
            Assert.Empty(mayoreo.GetArticulos("1", limit: 2, offset: 2));

            // El articulo convertido se guarda tal cual con su precio y su existencia.
            var empresaId = Ajustes.NuevoId();
            var articulo = pagina[0];
            articulo.empresa_api_id = empresaId;
            articulo.ExistenciaPublicaciones.ForEach(e => e.empresa_api_id = empresaId);
            articulo.PreciosPublicacion.ForEach(p => p.empresa_api_id = empresaId);
            new ArticuloRepository(Ajustes.DB).Add(articulo);
            // Sucursal 3 comes from the config rows, which set sucursal_api_id to 3.
            var guardado = new ArticuloRepository(Ajustes.DB).GetByClave("pr-martillo", 3, empresaId);
            Assert.Equal(("lp-mayoreo", 110m, "1", 10m), (guardado.PreciosPublicacion.Single().Clave_Lista_Precio, guardado.PreciosPublicacion.Single().Precio, guardado.ExistenciaPublicaciones.Single().Clave_Almacen, guardado.ExistenciaPublicaciones.Single().Existencia));
        }

        [Fact]
        public void BusquedaPorSkuCaeALaClave()
        {
            var api = new APISicarX(Configs());
            // "pr-clavos" is a key, not a SKU, so the lookup falls back to the key and returns the
            // SKU "CLAV-100".
            Assert.Equal("CLAV-100", api.GetArticuloBySKU("pr-clavos").Sku);
            // When neither the SKU nor the key matches, the message names the value searched.
            Assert.Contains("NO-EXISTE", Assert.ThrowsAny<Exception>(() => api.GetArticuloBySKU("NO-EXISTE")).Message);
        }

        /// <summary>
        /// A new GUID order number makes each sale distinct. The line amounts, 150 + 35, add up to
        /// the 185 total.
        /// </summary>
        private static Venta NuevaVenta(string clave) => new Venta
        {
            Id = 55, Empresa_Id = 7, Sucursal_Id = 3, No_Orden = "ORD-" + Guid.NewGuid().ToString("N"), Folio = "W-55", Estatus = "P", Forma_De_Pago = "04", Importe_Total = 185m,
            Venta_Detalles = new List<Venta_Detalle> {
                new Venta_Detalle { Clave_Articulo = clave, Cantidad = 1, Precio_Unitario = 150, Clave_Unidad = "H87" },
                new Venta_Detalle { Clave_Articulo = "pr-clavos", Cantidad = 1, Precio_Unitario = 35, Clave_Unidad = "XBX" } }
        };

        [Fact]
        public void Ventas()
        {
            // The customer and the cash register for the ERP sale come from cliente_erp and
            // caja_cobro_erp.
            var api = new APISicarX(Configs(("cliente_erp", "ag-001"), ("caja_cobro_erp", "cj-1")));
            var folios = api.PostVenta(NuevaVenta("pr-martillo"));
            var folio = folios.Single();
            // The one folio returned carries the sale's company, sucursal, Id and folio, and is
            // not cancelled.
            Assert.Equal((7, 3, 55, "W-55", false), (folio.empresa_api_id, folio.sucursal_api_id, folio.Ixvavik_Id, folio.Ixvavik_Folio, folio.Cancelado));
            var consulta = api.GetSaleConsult(folio, "1");
            // Erp_Folio is "V" followed by the ERP folio number, and Erp_Id is the ERP id as text.
            Assert.Equal(("ACTIVE", "V" + consulta.folio, consulta.id.ToString()), (consulta.status, folio.Erp_Folio, folio.Erp_Id));

            // El ERP rechaza un producto que no tiene.
            Assert.Contains("400", Assert.ThrowsAny<Exception>(() => api.PostVenta(NuevaVenta("pr-nada"))).Message);
        }

        [Fact]
        public void VentaCanceladaCancelaSusFolios()
        {
            // Sin BRANCH_ID se usa la sucursal 0.
            var api = new APISicarX(Configs(("BRANCH_ID", null)).Where(c => c.nombre != "BRANCH_ID").ToList());
            var venta = NuevaVenta("pr-martillo");
            // The folios from the first post are kept on the sale, so the cancel below has folios
            // to act on.
            venta.Documento_FoliosOrigen = api.PostVenta(venta);
            // Status "C" makes the next post cancel the ERP sale instead of creating one.
            venta.Estatus = "C";
            Assert.True(api.PostVenta(venta).Single().Cancelado);
            // The ERP now reports the sale as CANCELED.
            Assert.Equal("CANCELED", api.GetSaleConsult(venta.Documento_FoliosOrigen.Single(), "").status);
            // Un folio ya cancelado solo se marca.
            Assert.True(api.PostVenta(venta).Single().Cancelado);

            // Without folios, the cancel fails with a message saying so.
            venta.Documento_FoliosOrigen = null;
            Assert.Contains("no cuenta con folios", Assert.ThrowsAny<Exception>(() => api.PostVenta(venta)).Message);
        }
    }
}
