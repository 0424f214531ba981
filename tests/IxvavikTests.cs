using SharedIxvavik.Library;
using SharedIxvavik.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xunit;

namespace Tests
{
    /// <summary>
    /// APIIxvavik como lo arma quien lo usa, contra el sustituto de la plataforma Ixvavik.
    /// </summary>
    public class IxvavikTests
    {
        /// <summary>
        /// Each call makes a fresh client, so no session state carries between calls.
        /// </summary>
        private static APIIxvavik Api(string usuario = "tienda@ixvavik.test", string clave = "tienda123") =>
            new APIIxvavik(new IxvavikAPIConfig { API_URL = Ajustes.Ixvavik, USER = usuario, CODE = clave });

        private static Config Sesion() => new Config { empresa_id = 7, sucursal_api_id = 3, nombre = "TOKEN", valor = Api().Login().token };

        [Fact]
        public void SesionYCuentas()
        {
            var token = Api().Login();
            Assert.Equal((7, 3, "tienda@ixvavik.test"), (token.empresa_Id, token.sucursal_Id, token.userName));
            // The token's expiry must lie in the future.
            Assert.True(token.fecha_Expira > DateTime.Now);
            Assert.True(Api().TestConexion(new Empresa { empresa_api_id = 7, sucursal_api_id = 3, token = token.token }));

            string correo = $"nuevo{Ajustes.NuevoId()}@ixvavik.test";
            Assert.Equal(correo, Api().Register(new ApiMeliUsuario { Correo = correo, Pwd = "clave1", Nombre = "Nuevo", Empresa_Id = 7 }).Correo);
            // The newly registered credentials log in right away.
            Assert.Equal(correo, Api(correo, "clave1").Login().userName);
        }

        [Fact]
        public void ErroresDeLaPlataforma()
        {
            var login = Assert.Throws<APIIxvavikException>(() => Api(clave: "mala").Login());
            // A bad password gives the platform's message and HTTP 401 in the exception.
            Assert.Equal(("Usuario o clave incorrectos", HttpStatusCode.Unauthorized), (login.Message, login.ErrorCode));

            // Missing fields come back together in one message, each as "[Field - message]".
            var registro = Assert.Throws<APIIxvavikException>(() => Api().Register(new ApiMeliUsuario { Nombre = "Sin correo" }));
            Assert.Contains("[Correo - El correo es obligatorio]", registro.Message);
            Assert.Contains("[Pwd - La clave es obligatoria]", registro.Message);

            var config = Sesion();
            // Unknown articles and orders come back as null, not as exceptions.
            Assert.Null(Api().Get(new Articulo { Clave = "no-existe" }, config));
            Assert.Null(Api().Get(new Venta { No_Orden = "no-existe" }, config));
            // A cutoff five days ahead yields null rather than an empty list.
            Assert.Null(Api().GetOrdenesRecibidas(DateTime.Now.AddDays(5), config));
            // A company with no token fails the connection test with false.
            Assert.False(Api().TestConexion(new Empresa { empresa_api_id = 7, sucursal_api_id = 3 }));
            // With crearNoExistentes false, an unknown article raises an error that names its key.
            Assert.Contains("No se encontro el articulo otro", Assert.Throws<APIIxvavikException>(() => Api().Add(new ArticuloSimple { Clave = "otro" }, config, "SICARX", crearNoExistentes: false)).Message);
        }

        [Fact]
        public void PublicarArticulos()
        {
            var config = Sesion();
            var martillo = Api().Add(new ArticuloSimple { Clave = "pr-martillo", Sku = "MART-01", Precio = 150, Existencias = 10 }, config, "SICARX");
            // Precio and Existencias on the simple article come back as Precio_Base and
            // Existencias on the result.
            Assert.Equal((1, 150f, 10f), (martillo.Id.Value, martillo.Precio_Base, martillo.Existencias));
            // Sin la clave se asigna por SKU.
            Assert.Equal(2, Api().Add(new ArticuloSimple { Clave = "pr-clavos", Sku = "clav-100", Precio = 35, Existencias = 40 }, config, "SICARX").Id);
            // Reads the stored stock back by key.
            Assert.Equal(40f, Api().Get(new Articulo { Clave = "pr-clavos" }, config).Existencias);

            // A random SKU makes each run create a new article.
            string sku = "KIT-" + Ajustes.NuevoId();
            var creado = Api().Add(new Articulo { Clave = "pr-" + sku, Sku = sku, Nombre = "Kit", Precio_Base = 175, Existencias = 2 }, config);
            Assert.Equal((175f, 2f), (Api().Get(new Articulo { Clave = "pr-" + sku }, config).Precio_Base, creado.Existencias));
        }

        [Fact]
        public void Ordenes()
        {
            var config = Sesion();
            var orden = Api().Get(new Venta { No_Orden = "ML-1001" }, config);
            // The seeded order ML-1001 carries two lines, a customer and a total of 185.
            Assert.Equal(("W-501", 2, "Ana Lopez", 185m), (orden.Folio, orden.Venta_Detalles.Count, orden.Cliente.Nombre, orden.Importe_Total));
            // The earlier cutoff returns both seeded orders in this order, and the later one only
            // ML-1002.
            Assert.Equal(new[] { "ML-1001", "ML-1002" }, Api().GetOrdenesRecibidas(new DateTime(2026, 12, 1), config).Select(v => v.No_Orden));
            Assert.Equal("ML-1002", Api().GetOrdenesRecibidas(new DateTime(2026, 12, 3), config).Single().No_Orden);
        }

        [Fact]
        public void FoliosYAvisos()
        {
            var config = Sesion();
            string erpFolio = "V" + Ajustes.NuevoId();
            Api().POSTFolioSistemaOrigen("ML-1002", new DocumentoFoliosOrigen { Ixvavik_Id = 502, Ixvavik_Folio = "W-502", Erp_Id = "1001", Erp_Folio = erpFolio }, config, true);
            // Con ValidarFolio, un folio ya registrado en la orden no se vuelve a subir.
            Api().POSTFolioSistemaOrigen("ML-1002", new DocumentoFoliosOrigen { Ixvavik_Id = 502, Ixvavik_Folio = "W-502", Erp_Id = "1002", Erp_Folio = erpFolio }, config, true);
            // The first upload's Erp_Id "1001" remains, so the second was skipped.
            Assert.Equal("1001", Api().Get(new Venta { No_Orden = "ML-1002" }, config).Documento_FoliosOrigen.Single(d => d.Erp_Folio == erpFolio).Erp_Id);
            // An unknown order number makes the upload fail.
            Assert.ThrowsAny<Exception>(() => Api().POSTFolioSistemaOrigen("X", new DocumentoFoliosOrigen { Ixvavik_Folio = "W-999", Erp_Folio = "V1" }, config));

            Api().SendNotificacion("Ventas", "Venta ML-1002 enviada al ERP", 3, config);
            // An empty message is rejected with the platform's validation text.
            Assert.Contains("El mensaje es obligatorio", Assert.Throws<APIIxvavikException>(() => Api().SendNotificacion("Ventas", "", 3, config)).Message);
        }
    }
}
