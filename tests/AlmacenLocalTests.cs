/*
 * Runs the shared repositories and helpers against a real Firebird server, using the connection
 * settings from Ajustes.DB. xUnit builds a new class instance for each test, so each test gets its
 * own random empresaId and its rows don't collide with other tests or earlier runs. Most tests
 * follow the same cycle: add rows, read them back through the lookups and filters, update them,
 * then delete them so the company's rows are gone at the end. The final test passes a caller-owned
 * connection and transaction into the repository calls.
 */
using Dapper;
using SharedIxvavik.Library;
using SharedIxvavik.Models;
using SharedIxvavik.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Contra el servidor Firebird real, por los repositorios como los arma quien los usa.
    /// </summary>
    public class AlmacenLocalTests
    {
        /// <summary>
        /// Built anew for every test, because Ajustes.DB creates a fresh DBConfig on each read.
        /// </summary>
        private readonly DBConfig db = Ajustes.DB;
        private readonly int empresaId = Ajustes.NuevoId();

        private Articulo NuevoArticulo(string clave, decimal precio, decimal existencia) => new Articulo
        {
            empresa_api_id = empresaId, sucursal_api_id = 1, Clave = clave, Sku = "SKU-" + clave, Nombre = "Articulo " + clave,
            PreciosPublicacion = new List<PrecioPublicacion> { new PrecioPublicacion { empresa_api_id = empresaId, sucursal_api_id = 1, Clave_Articulo = clave, Clave_Lista_Precio = "L1", Precio = precio } },
            ExistenciaPublicaciones = new List<ExistenciaPublicacion> { new ExistenciaPublicacion { empresa_api_id = empresaId, sucursal_api_id = 1, Clave_Articulo = clave, _Clave_Almacen = "A1", Existencia = existencia } }
        };

        [Fact]
        public void Empresas()
        {
            var repo = new EmpresaRepository(db);
            var empresa = new Empresa { empresa_api_id = empresaId, sucursal_api_id = 2, nombre = "Acme " + empresaId, usuario = $"ventas{empresaId}@acme.mx", erp = "SICARX", sincroniza_articulos = true, token = "tk" };
            // Add returns a nullable id, and Value fails if the insert produced none.
            int id = repo.Add(empresa).Value;

            Assert.Equal("tk", repo.GetById(id).token);
            Assert.Equal(id, repo.GetByApiId(empresaId, 2).Id);
            // The upper-case address still finds the row, so the email lookup ignores case.
            Assert.Equal(id, repo.GetByEmail($"VENTAS{empresaId}@ACME.MX").Id);
            Assert.Equal(id, repo.GetByName("Acme " + empresaId).Id);
            Assert.True(repo.GetByApiId(empresaId, 2).sincroniza_articulos);
            // The search text "acme" finds "Acme …" in any case. The empresa filter keeps the
            // result to this test's single row.
            Assert.Single(repo.Get(null, null, "acme", empresaId, null, null, true));
            // Searching with the company id as text, limited to sucursal 2, finds the same single
            // row.
            Assert.Single(repo.Get(null, null, empresaId.ToString(), null, 2, null));

            // Una segunda fila de la misma empresa y sucursal se rechaza.
            Assert.ThrowsAny<Exception>(() => repo.Add(new Empresa { empresa_api_id = empresaId, sucursal_api_id = 2, nombre = "otra" }));

            // Update finds the row by empresa_api_id and sucursal_api_id, not by Id, because no Id
            // is set.
            Assert.True(repo.Update(new Empresa { empresa_api_id = empresaId, sucursal_api_id = 2, nombre = "Acme SA", usuario = empresa.usuario }));
            var fecha = new DateTime(2026, 1, 2, 3, 4, 5);
            Assert.True(repo.UpdateFechaSincro(new Empresa { empresa_api_id = empresaId, sucursal_api_id = 2, fecha_Ultima_Sincro = fecha }));
            var leida = repo.GetById(id);
            // A tuple compares both fields in one assertion.
            Assert.Equal(("Acme SA", fecha), (leida.nombre, leida.fecha_Ultima_Sincro));

            // A different sucursal under the same company is allowed, unlike the duplicate above.
            int id2 = repo.Add(new Empresa { empresa_api_id = empresaId, sucursal_api_id = 3, nombre = "Acme 3" }).Value;
            // Both rows, sucursal 2 and 3, come back for the company.
            Assert.Equal(2, repo.GetListByApiId(empresaId).Count);
            Assert.True(repo.Delete(leida));
            Assert.True(repo.DeleteById(id2));
            // With both rows deleted, the company has no rows left for later runs to trip over.
            Assert.Empty(repo.GetListByApiId(empresaId));
        }

        [Fact]
        public void Configuraciones()
        {
            var repo = new ConfiguracionRepository(db);
            // Starts the upsert check: the first Add inserts and returns the new id.
            int id = repo.Add(new Configuracion { empresa_api_id = empresaId, sucursal_api_id = 1, nombre = "EMAIL", valor = "a@b.mx" }).Value;
            // Agregar el mismo nombre actualiza la misma fila.
            Assert.Equal(id, repo.Add(new Configuracion { empresa_api_id = empresaId, sucursal_api_id = 1, nombre = "EMAIL", valor = "c@d.mx" }));
            // A second name in the same sucursal gets its own row.
            int idToken = repo.Add(new Configuracion { empresa_api_id = empresaId, sucursal_api_id = 1, nombre = "ACCESS_TOKEN", valor = "x" }).Value;
            // The same name in sucursal 2 is a separate row, since the upsert key includes the
            // sucursal.
            repo.Add(new Configuracion { empresa_api_id = empresaId, sucursal_api_id = 2, nombre = "EMAIL", valor = "e@f.mx" });

            // The value from the second EMAIL Add replaced the first.
            Assert.Equal("c@d.mx", repo.GetById(id).valor);
            // Sucursal 1 holds two rows: EMAIL and ACCESS_TOKEN.
            Assert.Equal(2, repo.GetByApiId(empresaId, 1).Count);
            // The name filter "email" matches "EMAIL", so it ignores case.
            Assert.Equal(id, repo.GetByApiId(empresaId, 1, nombre: "email").Single().Id);
            // The text "token" matches only ACCESS_TOKEN within sucursal 1.
            Assert.Single(repo.Get(null, null, "token", empresaId, 1, null));

            // Update finds the row by company, sucursal and name.
            Assert.True(repo.Update(new Configuracion { empresa_api_id = empresaId, sucursal_api_id = 1, nombre = "ACCESS_TOKEN", valor = "y" }));
            Assert.Equal("y", repo.GetById(idToken).valor);
            Assert.True(repo.Delete(repo.GetById(idToken)));
            Assert.True(repo.DeleteById(id));
            Assert.True(repo.DeleteBySucursal(empresaId, 2));
            Assert.Empty(repo.Get(null, null, null, empresaId, null, null));
        }

        [Fact]
        public void ArticulosConPrecioYExistencia()
        {
            var repo = new ArticuloRepository(db);
            // C1 is added first, and its id is checked against the later upsert.
            int id = repo.Add(NuevoArticulo("C1", 100m, 12m)).Value;
            repo.Add(NuevoArticulo("C2", 5m, 1m));
            // Un segundo Add de la misma clave actualiza y guarda el precio y la existencia anteriores.
            Assert.Equal(id, repo.Add(NuevoArticulo("C1", 110m, 15m)));

            var art = repo.GetByClave("C1", 1, empresaId);
            // Before the second Add, C1's price was 100. The new 110 becomes Precio and the old
            // 100 moves to Precio_Anterior. Stock goes the same way: 12 to 15.
            Assert.Equal((110m, 100m), (art.PreciosPublicacion.Single().Precio, art.PreciosPublicacion.Single().Precio_Anterior));
            Assert.Equal((15m, 12m, "A1"), (art.ExistenciaPublicaciones.Single().Existencia, art.ExistenciaPublicaciones.Single().Exist_Anterior, art.ExistenciaPublicaciones.Single().Clave_Almacen));

            // Both articles are listed for sucursal 1 and this company.
            Assert.Equal(2, repo.GetList(1, empresaId).Count);
            // With the extra arguments 1 and 1, only one of the two rows comes back.
            Assert.Single(repo.GetList(1, empresaId, 1, 1));
            // The search "sku-c1" matches SKU "SKU-C1" regardless of case.
            var encontrados = repo.GetList(1, empresaId, "sku-c1");
            // The list projection exposes price and stock as float, so 110 and 15 are compared as
            // floats.
            Assert.Equal((110f, 15f), (encontrados.Single().Precio, encontrados.Single().Existencias));
            // "articulo" matches both names "Articulo C1" and "Articulo C2".
            Assert.Equal(2, repo.GetCountFiltrado(1, empresaId, "articulo"));

            Assert.True(repo.UpdateStatusConexion(id, (HttpStatusCode)429));
            Assert.True(repo.UpdateIdArticuloMeli(id, 77));
            var fecha = new DateTime(2026, 3, 4, 5, 6, 7);
            Assert.True(repo.UpdateFechaSincronizacion(id, fecha));
            Assert.True(repo.UpdateFechaActualizacion(id, fecha));
            // Re-read so the four updates are checked against stored values, not the local object.
            art = repo.GetByClave("C1", 1, empresaId);
            Assert.Equal((HttpStatusCode.RequestTimeout, 77, fecha, fecha), (art.STATUS_CONNECTION, art.idArticuloMeli, art.Fecha_Sincronizacion, art.Fecha_Actualizacion));

            // Delete finds the article by company, sucursal and Clave, without an Id.
            Assert.True(repo.Delete(new Articulo { empresa_api_id = empresaId, sucursal_api_id = 1, Clave = "C1" }));
            // Sin Id ni Clave_Almacen, la existencia se busca por el almacen de respaldo.
            Assert.True(new ExistenciaArticuloRepository(db).Delete(new ExistenciaPublicacion { empresa_api_id = empresaId, sucursal_api_id = 1, Clave_Articulo = "C2", Clave_Almacen = "", _Clave_Almacen = "A1" }));
            // Id is nullable on the read model, so Value is needed to call DeleteById.
            Assert.True(repo.DeleteById(repo.GetByClave("C2", 1, empresaId).Id.Value));
            // With both articles gone, the company's list is empty.
            Assert.Empty(repo.GetList(1, empresaId));
        }

        [Fact]
        public void DiferenciasDePrecioYExistencia()
        {
            var repo = new ArticuloRepository(db);
            // Taken one minute before any writes, so every row this test writes falls after it.
            var desde = DateTime.Now.AddMinutes(-1);
            repo.Add(NuevoArticulo("D1", 10m, 3m));
            repo.Add(NuevoArticulo("D2", 20m, 4m));
            // Newly added articles report both a price difference and a stock difference.
            Assert.All(repo.GetDiferencias(1, empresaId), a => Assert.True(a.Diferencia_Precio && a.Diferencia_Existencia));

            // Clears the difference flags on each article that was reported.
            repo.GetDiferencias(1, empresaId).ForEach(a => repo.RestaurarDiferencias(a));
            // After restoring, no article carries either flag.
            Assert.All(repo.GetDiferencias(1, empresaId), a => Assert.False(a.Diferencia_Precio || a.Diferencia_Existencia));

            // Re-adding D2 changes only its price (20 to 25), while stock stays at 4.
            repo.Add(NuevoArticulo("D2", 25m, 4m));
            // Filtering from desde leaves exactly one flagged article. Single fails if D1 were
            // also flagged.
            var cambiado = repo.GetDiferencias(1, empresaId, fechaUpdate: desde).Single(a => a.Diferencia_Precio || a.Diferencia_Existencia);
            // D2 shows the new price and no stock difference.
            Assert.Equal(("D2", 25f, false), (cambiado.Clave, cambiado.Precio, cambiado.Diferencia_Existencia));
            // A cutoff two minutes ahead excludes every row written so far.
            Assert.Empty(repo.GetDiferencias(1, empresaId, fechaUpdate: DateTime.Now.AddMinutes(2)));
        }

        [Fact]
        public void Ventas()
        {
            // Covers how sales are stored: rounding, status letters, ERP folio joining, and upsert
            // by order number.
            var repo = new VentaRepository(db);
            var venta = new Venta
            {
                Empresa_Id = empresaId, Sucursal_Id = 1, No_Orden = "ABC1", Folio = "F-" + empresaId, Estatus = "FACTURADA", Importe_Total = 10.456m, Descuento_Importe = 1.234f,
                Documento_FoliosOrigen = new List<DocumentoFoliosOrigen> {
                    new DocumentoFoliosOrigen { empresa_api_id = empresaId, sucursal_api_id = 1, Ixvavik_Folio = "F-" + empresaId, Erp_Folio = "A1" },
                    new DocumentoFoliosOrigen { empresa_api_id = empresaId, sucursal_api_id = 1, Ixvavik_Folio = "F-" + empresaId, Erp_Folio = "A2" } }
            };
            // The two origin folios attached to this sale are the source of Folio_ERP below.
            int id = repo.Add(venta).Value;
            repo.Add(new Venta { Empresa_Id = empresaId, Sucursal_Id = 1, No_Orden = "XYZ2", Folio = "G", Estatus = "p" });

            var leida = repo.GetByOrden("ABC1", 1, empresaId);
            // Amounts are rounded to two places: 10.456 becomes 10.46 and 1.234 becomes 1.23.
            // Folio_ERP joins the ERP folios with a comma, giving "A1,A2".
            Assert.Equal((id, "FACTURADA", 10.46m, 1.23f, "A1,A2"), (leida.Id.Value, leida.Estatus, leida.Importe_Total, leida.Descuento_Importe, leida.Folio_ERP));
            // El estatus se guarda como una letra.
            Assert.Equal("F", DBContext.GetInstance().GetConnection(db).ExecuteScalar<string>($"SELECT estatus FROM ventas WHERE id = {id}"));
            // The Ixvavik folio finds the same sale as the order number.
            Assert.Equal(id, repo.GetByFolio("F-" + empresaId, 1, empresaId).Id);
            Assert.Equal("PENDIENTE", repo.GetByOrden("XYZ2", 1, empresaId).Estatus);

            // Un segundo Add de la misma orden la actualiza.
            Assert.Equal(id, repo.Add(new Venta { Empresa_Id = empresaId, Sucursal_Id = 1, No_Orden = "ABC1", Folio = "F-" + empresaId, Estatus = "C" }));
            // Status "C" reads back as "CANCELADO".
            Assert.Equal("CANCELADO", repo.GetByOrden("ABC1", 1, empresaId).Estatus);

            // The upsert left two sales for the company, not three.
            Assert.Equal(2, repo.GetList(1, empresaId).Count);
            // With the arguments 1 and 0, a single sale comes back.
            Assert.Single(repo.GetList(1, empresaId, 1, 0));
            Assert.Equal("ABC1", repo.GetList(1, empresaId, "abc").Single().No_Orden);
            Assert.Equal(1, repo.GetCountFiltrado(1, empresaId, "abc"));
        }

        [Fact]
        public void FoliosDelErp()
        {
            var repo = new DocumentoFoliosOrigenRepository(db);
            var doc = new DocumentoFoliosOrigen { empresa_api_id = empresaId, sucursal_api_id = 1, Ixvavik_Id = 5, Ixvavik_Folio = "V1", Erp_Id = "99", Erp_Folio = "A-1" };
            // Starts the upsert check for origin folios.
            int id = repo.Add(doc).Value;
            // El mismo folio del ERP se actualiza en su fila.
            Assert.Equal(id, repo.Add(new DocumentoFoliosOrigen { empresa_api_id = empresaId, sucursal_api_id = 1, Ixvavik_Folio = "V1", Erp_Id = "100", Erp_Folio = "A-1" }));
            // The lookup by Ixvavik folio returns a list. It holds one row, now with Erp_Id "100".
            Assert.Equal("100", repo.GetByFolio("V1", 1, empresaId).Single().Erp_Id);

            // Update finds the row by company, sucursal and Ixvavik folio, and rewrites Erp_Id and
            // Documento.
            Assert.True(repo.Update(new DocumentoFoliosOrigen { empresa_api_id = empresaId, sucursal_api_id = 1, Ixvavik_Folio = "V1", Erp_Id = "101", Erp_Folio = "A-1", Documento = "VENTA" }));
            Assert.True(repo.UpdateStatusCancelado(new DocumentoFoliosOrigen { empresa_api_id = empresaId, sucursal_api_id = 1, Ixvavik_Folio = "V1", Cancelado = true }));
            var leido = repo.GetByFolio("V1", 1, empresaId).Single();
            Assert.Equal(("101", "VENTA", true), (leido.Erp_Id, leido.Documento, leido.Cancelado));
        }

        [Fact]
        public void Ayudantes()
        {
            Assert.True(DBContext.GetInstance().TestConexion(db));
            // A copy of the settings with a wrong password makes TestConexion return false rather
            // than throw.
            Assert.False(DBContext.GetInstance().TestConexion(new DBConfig { CADENACONEXION = db.CADENACONEXION, USUARIO = db.USUARIO, CLAVE = "mala", RUTABD = db.RUTABD, DATABASENAME = db.DATABASENAME, HOST = db.HOST, PUERTO = db.PUERTO }));
            // Execute returns the affected row count. It is 0 because this instance's fresh
            // empresaId has no configuration rows.
            Assert.Equal(0, DBContext.Execute($"DELETE FROM configuraciones WHERE empresa_api_id = {empresaId}", db));

            var cfgs = new List<Config> { new Config { nombre = "Email", valor = "a@b.mx" } };
            // " email " updates the "Email" entry, so the name is matched trimmed and regardless
            // of case.
            Utils.SetValorTextByCfg(cfgs, " email ", "c@d.mx");
            Utils.SetValorTextByCfg(cfgs, "update_token", "S");
            // A name that is missing reads as an empty string, not null.
            Assert.Equal(("c@d.mx", "S", ""), (Utils.GetValorTextByCfg(cfgs, "EMAIL"), Utils.GetValorTextByCfg(cfgs, "UPDATE_TOKEN"), Utils.GetValorTextByCfg(cfgs, "nada")));
            // Convert maps Clave_Cliente to ID.
            Assert.Equal("K1", Utils.Convert(new List<ClienteVM> { new ClienteVM { Clave_Cliente = "K1", Nombre = "n" } }).Single().ID);
            // A null list converts to an empty list.
            Assert.Empty(Utils.Convert((List<Lista_Precio>)null));
            // Checks the lowercase hex SHA-512 of "abc" by its first 16 characters.
            Assert.StartsWith("ddaf35a193617aba", Utils.CalcularSHA512("abc"));

            // Converting Config to the saved form turns Id 0 into null and copies empresa_id into
            // empresa_api_id.
            var guardadas = UtilsAPIService.ConvertConfiguracion(new List<Config> { new Config { Id = 0, empresa_id = 4, sucursal_api_id = 5, nombre = "N", valor = "V" } });
            Assert.Equal((null, 4, 5), (guardadas[0].Id, guardadas[0].empresa_api_id, guardadas[0].sucursal_api_id));
            // Converting back restores Id 0 and empresa_id 4.
            Assert.Equal((0, 4), (UtilsAPIService.ConvertConfiguracion(guardadas)[0].Id.Value, UtilsAPIService.ConvertConfiguracion(guardadas)[0].empresa_id));
            var token = UtilsAPIService.ConvertEmpresaToConfigToken(new Empresa { empresa_api_id = 4, sucursal_api_id = 5, token = "t" });
            // The company token becomes a config entry named "TOKEN" that keeps the sucursal.
            Assert.Equal(("TOKEN", "t", 5), (token.nombre, token.valor, token.sucursal_api_id));
            // The result is true for a moment already past and false for one five minutes ahead.
            Assert.True(UtilsAPIService.ValidFechaExpiracionToken(DateTime.Now.AddMinutes(-1)));
            Assert.False(UtilsAPIService.ValidFechaExpiracionToken(DateTime.Now.AddMinutes(5)));
            // The call with one argument, a day back, gives false, while now compared with
            // tomorrow gives true.
            Assert.True(UtilsAPIService.CompareDateTime(DateTime.Now, DateTime.Now.AddDays(1)));
            Assert.False(UtilsAPIService.CompareDateTime(DateTime.Now.AddDays(-1)));

            var cifrado = new OpenEncripter().encripter("secreto");
            Assert.NotEqual("secreto", cifrado);
            Assert.Equal("secreto", new OpenEncripter().decripter(cifrado));
            // The round trip also holds for non-ASCII text such as "ñ".
            Assert.Equal("contraseña", new OpenEncripter().decripter(new OpenEncripter().encripter("contraseña")));
        }

        [Fact]
        public void BusquedaDentroDeLaTransaccionDelLlamador()
        {
            // Runs each repository call inside one open transaction owned by the test.
            var repo = new ArticuloRepository(db);
            using var cn = DBContext.GetInstance().GetConnection(db);
            cn.Open();
            using var tx = cn.BeginTransaction();
            // The second Add in the same transaction must see the uncommitted first row to return
            // the same id.
            int id = repo.Add(NuevoArticulo("T1", 1m, 1m), cn, tx).Value;
            Assert.Equal(id, repo.Add(NuevoArticulo("T1", 2m, 2m), cn, tx));
            Assert.True(repo.Update(new Articulo { empresa_api_id = empresaId, sucursal_api_id = 1, Clave = "T1", Nombre = "n" }, cn, tx));
            // The row is deleted before commit, so the commit leaves nothing behind.
            Assert.True(repo.Delete(new Articulo { empresa_api_id = empresaId, sucursal_api_id = 1, Clave = "T1" }, cn, tx));
            tx.Commit();
        }
    }
}
