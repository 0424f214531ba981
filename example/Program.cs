/*
 * Runs one synchronisation round between the platform, the ERP and a local Firebird database. It
 * signs in to the platform and saves the company with its token, then stores the ERP settings and
 * builds the ERP client from the stored rows. Next it pages articles from the ERP into the local
 * database and publishes the ones whose price or stock changed. Finally it posts the orders
 * received since the last round to the ERP, records their folios in both places and stamps the
 * sync time. The settings must be stored before they are read back, and the last sync date is read
 * for the orders before the end of the round overwrites it.
 */
using Newtonsoft.Json;
using SharedIxvavik.Library;
using SharedIxvavik.Models;
using SharedIxvavik.Repository;
using SicarX.Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

// Una vuelta de sincronizacion entre la plataforma Ixvavik y el ERP SicarX sobre la base local Firebird.
// Los ajustes vienen de ejemplo.json y de la linea de comandos (--NOMBRE=valor).
var ajustes = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ejemplo.json")));
// The text is split at the first '=', so "--FB_PUERTO=3050" sets FB_PUERTO to "3050" and a value
// may itself contain '='. An argument without "--" or without '=' is ignored, and a new name is
// added to the settings.
foreach (var arg in args.Where(a => a.StartsWith("--") && a.Contains('=')))
    ajustes[arg.Substring(2, arg.IndexOf('=') - 2)] = arg.Substring(arg.IndexOf('=') + 1);

// A missing key throws KeyNotFoundException, and a non-numeric FB_PUERTO throws FormatException,
// before any repository is built.
var db = new DBConfig { CADENACONEXION = ajustes["FB_CADENACONEXION"], USUARIO = ajustes["FB_USUARIO"], CLAVE = ajustes["FB_CLAVE"], HOST = ajustes["FB_HOST"], PUERTO = int.Parse(ajustes["FB_PUERTO"]), RUTABD = ajustes["FB_RUTABD"], DATABASENAME = ajustes["FB_DATABASENAME"] };
var repoEmpresas = new EmpresaRepository(db);
var repoConfiguraciones = new ConfiguracionRepository(db);
var repoArticulos = new ArticuloRepository(db);
var repoVentas = new VentaRepository(db);
var repoFolios = new DocumentoFoliosOrigenRepository(db);

// 1. Sesion en la plataforma; la empresa con su token y los ajustes del ERP de la sucursal.
var ixvavik = new APIIxvavik(new IxvavikAPIConfig { API_URL = ajustes["IXVAVIK_URL"], USER = ajustes["IXVAVIK_USUARIO"], CODE = ajustes["IXVAVIK_CLAVE"] });
var sesion = ixvavik.Login();
Console.WriteLine($"Plataforma: sesion de {sesion.userName}, empresa {sesion.empresa_Id}, sucursal {sesion.sucursal_Id}");

// The existing row is looked up by the platform's company and branch ids; otherwise a new company
// is started with erp SICARX and article sync on.
var empresa = repoEmpresas.GetByApiId(sesion.empresa_Id, sesion.sucursal_Id) ?? new Empresa { empresa_api_id = sesion.empresa_Id, sucursal_api_id = sesion.sucursal_Id, nombre = sesion.userName, erp = "SICARX", sincroniza_articulos = true };
empresa.usuario = sesion.userName;
empresa.token = sesion.token;
empresa.fecha_Expira = sesion.fecha_Expira;
// A null Id means the row is new, and Add returns the key it was given.
if (empresa.Id == null) empresa.Id = repoEmpresas.Add(empresa);
else repoEmpresas.Update(empresa);
Console.WriteLine($"Base local: empresa {empresa.Id} guardada con su token (ultima sincronizacion: {empresa.fecha_Ultima_Sincro?.ToString() ?? "nunca"})");

// Each of these ten names must be present in the settings, or the indexer throws.
foreach (var nombre in new[] { "EMAIL", "PASSWORD", "BRANCH_ID", "URL_API", "URL_LOGIN", "lista_precio_erp", "numero_precio_erp", "cliente_erp", "caja_cobro_erp", "forma_pago_erp" })
    repoConfiguraciones.Add(new Configuracion { empresa_api_id = empresa.empresa_api_id, sucursal_api_id = empresa.sucursal_api_id, nombre = nombre, valor = ajustes[nombre] });

// 2. El ERP con los ajustes guardados.
var configs = UtilsAPIService.ConvertConfiguracion(repoConfiguraciones.GetByApiId(empresa.empresa_api_id, empresa.sucursal_api_id));
var erp = new APISicarX(configs);
Console.WriteLine($"ERP: {configs.Count} ajustes guardados; lista de precios principal {erp.GetPrecioPrincipal().Nombre}");
// Only when the configs list holds UPDATE_TOKEN "S" after the ERP client was built is its
// ACCESS_TOKEN value written back to the database.
if (Utils.GetValorTextByCfg(configs, "UPDATE_TOKEN") == "S")
{
    repoConfiguraciones.Add(new Configuracion { empresa_api_id = empresa.empresa_api_id, sucursal_api_id = empresa.sucursal_api_id, nombre = "ACCESS_TOKEN", valor = Utils.GetValorTextByCfg(configs, "ACCESS_TOKEN") });
    Console.WriteLine("ERP: token nuevo guardado en ACCESS_TOKEN");
}

// 3. Articulos del ERP a la base local, y los que cambiaron a la plataforma.
int leidos = 0;
// Pages of 25 are read from page 0 and the loop stops at the first shorter page. For example, 60
// articles give pages of 25, 25 and 10, and leidos ends at 60. When the total is a multiple of 25,
// one more empty page is fetched.
for (int pagina = 0; ; pagina++)
{
    var articulos = erp.GetArticulos(ajustes["ALMACEN_ERP"], null, 25, pagina);
    articulos.ForEach(a => repoArticulos.Add(a));
    leidos += articulos.Count;
    if (articulos.Count < 25) break;
}
Console.WriteLine($"ERP: {leidos} articulos guardados con su precio y existencia");

var tokenPlataforma = UtilsAPIService.ConvertEmpresaToConfigToken(empresa);
foreach (var art in repoArticulos.GetDiferencias(empresa.sucursal_api_id, empresa.empresa_api_id).Where(a => a.Diferencia_Precio || a.Diferencia_Existencia))
{
    // Id.Value throws InvalidOperationException when the looked-up article has no Id.
    int id = repoArticulos.GetByClave(art.Clave, empresa.sucursal_api_id, empresa.empresa_api_id).Id.Value;
    try
    {
        var publicado = ixvavik.Add(art, tokenPlataforma, "SICARX");
        // The difference is cleared and the date stamped only after the platform accepted the
        // article. On APIIxvavikException only the error code is stored, and any other exception
        // ends the run.
        repoArticulos.RestaurarDiferencias(art);
        repoArticulos.UpdateFechaSincronizacion(id, DateTime.Now);
        Console.WriteLine($"Plataforma: articulo {art.Clave} ({art.Sku}) publicado: precio {publicado.Precio_Base}, existencia {publicado.Existencias}");
    }
    catch (APIIxvavikException ex)
    {
        repoArticulos.UpdateStatusConexion(id, ex.ErrorCode);
        Console.WriteLine($"Plataforma: articulo {art.Clave} no publicado ({(int)ex.ErrorCode}): {ex.Message}");
    }
}

// 4. Ordenes recibidas en la plataforma: a la base local y al ERP, con sus folios de vuelta.
var ordenes = ixvavik.GetOrdenesRecibidas(empresa.fecha_Ultima_Sincro ?? DateTime.MinValue, tokenPlataforma) ?? new List<Venta>();
Console.WriteLine($"Plataforma: {ordenes.Count} ordenes recibidas");
// Each order is stored locally before it is posted, so it stays stored even when the ERP post
// fails. Any exception is printed and the loop moves on to the next order.
foreach (var venta in ordenes)
{
    repoVentas.Add(venta);
    try
    {
        foreach (var folio in erp.PostVenta(venta))
        {
            // Each folio is saved locally first and then sent to the platform against the order
            // number.
            repoFolios.Add(folio);
            ixvavik.POSTFolioSistemaOrigen(venta.No_Orden, folio, tokenPlataforma);
            Console.WriteLine($"ERP: orden {venta.No_Orden} ({venta.Folio}) -> folio {folio.Erp_Folio}{(folio.Cancelado ? " cancelado" : "")}, enviado a la plataforma");
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine($"ERP: orden {venta.No_Orden} ({venta.Folio}) no enviada: {ex.Message}");
    }
}

// Stamped after every order was tried, including failed ones, and this is the date the next round
// passes to GetOrdenesRecibidas.
empresa.fecha_Ultima_Sincro = DateTime.Now;
repoEmpresas.UpdateFechaSincro(empresa);
Console.WriteLine($"Base local: ultima sincronizacion {empresa.fecha_Ultima_Sincro}");
