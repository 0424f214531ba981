// Stand-in for the Ixvavik platform's REST API, started on 127.0.0.1 for the tests and the example. It
// answers what APIIxvavik calls from its data file (ixvavik.json) and keeps what it is sent in memory.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using SharedIxvavik.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace IxvavikStandIn
{
    public static class Program
    {
        public static void Main(string[] args) => Crear(args).Run();

        /// <summary>
        /// --urls sets where it listens (http://127.0.0.1:5082 by default), --datos the data file.
        /// </summary>
        public static WebApplication Crear(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5082");
            var app = builder.Build();
            var plataforma = new Plataforma(builder.Configuration["datos"] ?? Path.Combine(AppContext.BaseDirectory, "ixvavik.json"));

            app.MapPost("/Login/Login", plataforma.Login);
            app.MapPost("/Usuarios", plataforma.Registrar);
            app.MapGet("/Sucursales/GetListSucursales", ctx => plataforma.ConSesion(ctx, plataforma.Sucursales));
            app.MapPut("/Articulos/ActualizarPrecioExistenciaByClave", ctx => plataforma.ConSesion(ctx, plataforma.ActualizarPorClave));
            app.MapPut("/Articulos/ActualizarPrecioExistenciaBySKU", ctx => plataforma.ConSesion(ctx, plataforma.ActualizarPorSku));
            app.MapGet("/Articulos/Clave", ctx => plataforma.ConSesion(ctx, plataforma.Articulo));
            app.MapGet("/Ventas/Orden", ctx => plataforma.ConSesion(ctx, plataforma.Orden));
            app.MapGet("/Ventas/GetListByFechaActualizacion", ctx => plataforma.ConSesion(ctx, plataforma.Ordenes));
            app.MapPost("/DocumentoFoliosOrigen", ctx => plataforma.ConSesion(ctx, plataforma.Folio));
            app.MapPost("/{tipo}/Notificacion", ctx => plataforma.ConSesion(ctx, plataforma.Notificacion));
            return app;
        }
    }

    public class Sucursal
    {
        public int Id { get; set; }
        public int Empresa_Id { get; set; }
        public string Nombre { get; set; }
    }

    public class Datos
    {
        public int horasToken { get; set; }
        public List<ApiMeliUsuario> usuarios { get; set; }
        public List<Sucursal> sucursales { get; set; }
        public List<Articulo> articulos { get; set; }
        public List<Venta> ventas { get; set; }
    }

    public class Plataforma
    {
        private readonly Datos _datos;
        private readonly Dictionary<string, TokenIxvavikAPI> _sesiones = new Dictionary<string, TokenIxvavikAPI>();
        private readonly List<object> _notificaciones = new List<object>();
        private readonly object _lock = new object();

        public Plataforma(string archivo)
        {
            _datos = JsonConvert.DeserializeObject<Datos>(File.ReadAllText(archivo));
        }

        private static async Task<T> Leer<T>(HttpContext ctx) => JsonConvert.DeserializeObject<T>(await new StreamReader(ctx.Request.Body).ReadToEndAsync());

        private static Task Responder(HttpContext ctx, int status, object cuerpo)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            return ctx.Response.WriteAsync(JsonConvert.SerializeObject(cuerpo));
        }

        private static Task Error(HttpContext ctx, int status, string tipo, string mensaje) =>
            Responder(ctx, status, new ErrorResponse { APLICATIVO = "IXVAVIK", TIPO = tipo, CODIGO = (System.Net.HttpStatusCode)status, MENSAJES = new List<string> { mensaje } });

        private static string Query(HttpContext ctx, string nombre) => ctx.Request.Query[nombre].ToString();

        private static bool Bandera(HttpContext ctx, string nombre) => bool.TryParse(Query(ctx, nombre), out bool valor) && valor;

        public async Task Login(HttpContext ctx)
        {
            var credencial = await Leer<UserIxvavikAPI>(ctx);
            TokenIxvavikAPI token;
            lock (_lock)
            {
                var usuario = _datos.usuarios.FirstOrDefault(u => string.Equals(u.Correo, credencial?.usuario, StringComparison.OrdinalIgnoreCase) && u.Pwd == credencial.clave);
                if (usuario == null)
                    token = null;
                else
                {
                    token = new TokenIxvavikAPI
                    {
                        token = Guid.NewGuid().ToString("N"), userName = usuario.Correo, usuario_Id = _datos.usuarios.IndexOf(usuario) + 1, empresa_Id = usuario.Empresa_Id ?? 0,
                        sucursal_Id = _datos.sucursales.FirstOrDefault(s => s.Empresa_Id == usuario.Empresa_Id)?.Id ?? 0, rol = usuario.Rol?.Tipo_Rol,
                        fecha_Creacion = DateTime.Now, fecha_Expira = DateTime.Now.AddHours(_datos.horasToken)
                    };
                    _sesiones[token.token] = token;
                }
            }
            if (token == null) await Error(ctx, 401, "LOGIN", "Usuario o clave incorrectos");
            else await Responder(ctx, 200, token);
        }

        /// <summary>
        /// Correo and Pwd are required; a missing one is answered as a validation error.
        /// </summary>
        public async Task Registrar(HttpContext ctx)
        {
            var usuario = await Leer<ApiMeliUsuario>(ctx);
            var errores = new Dictionary<string, List<string>>();
            if (string.IsNullOrWhiteSpace(usuario.Correo)) errores["Correo"] = new List<string> { "El correo es obligatorio" };
            if (string.IsNullOrWhiteSpace(usuario.Pwd)) errores["Pwd"] = new List<string> { "La clave es obligatoria" };
            if (errores.Count > 0)
            {
                await Responder(ctx, 400, new ErrorResponseValid { type = "validation", title = "Uno o mas errores de validacion", status = System.Net.HttpStatusCode.BadRequest, traceId = ctx.TraceIdentifier, errors = errores });
                return;
            }
            bool existe;
            lock (_lock)
            {
                existe = _datos.usuarios.Any(u => string.Equals(u.Correo, usuario.Correo, StringComparison.OrdinalIgnoreCase));
                if (!existe) _datos.usuarios.Add(usuario);
            }
            if (existe) await Error(ctx, 400, "USUARIO", $"El correo {usuario.Correo} ya esta registrado");
            else await Responder(ctx, 200, usuario);
        }

        /// <summary>
        /// Runs the call only with a Bearer token that Login issued and that is still in force.
        /// </summary>
        public async Task ConSesion(HttpContext ctx, Func<HttpContext, TokenIxvavikAPI, Task> llamada)
        {
            string autorizacion = ctx.Request.Headers.Authorization.ToString();
            TokenIxvavikAPI sesion = null;
            lock (_lock)
                if (autorizacion.StartsWith("Bearer ") && _sesiones.TryGetValue(autorizacion.Substring(7), out var token) && token.fecha_Expira > DateTime.Now)
                    sesion = token;
            if (sesion == null) await Error(ctx, 401, "SESION", "No autorizado");
            else await llamada(ctx, sesion);
        }

        public Task Sucursales(HttpContext ctx, TokenIxvavikAPI sesion)
        {
            int pagina = int.TryParse(Query(ctx, "paginas"), out int p) ? p : 0;
            int porPagina = int.TryParse(Query(ctx, "totalXpagina"), out int t) && t > 0 ? t : int.MaxValue;
            return Responder(ctx, 200, _datos.sucursales.Where(s => s.Empresa_Id == sesion.empresa_Id).Skip(pagina * porPagina).Take(porPagina).ToList());
        }

        /// <summary>
        /// The branch's item with that clave, or, when autoAsignarBySKU, the one with that SKU (which
        /// then takes the clave); a missing one is created only when crearNoExistentes. A null price
        /// or stock leaves the stored one as it is.
        /// </summary>
        private async Task Actualizar(HttpContext ctx, int empresaId, int sucursalId, string clave, string sku, string nombre, float? precio, float? existencias)
        {
            Articulo articulo;
            lock (_lock)
            {
                articulo = _datos.articulos.FirstOrDefault(a => a.Sucursal_Id == sucursalId && !string.IsNullOrEmpty(clave) && a.Clave == clave);
                if (articulo == null && Bandera(ctx, "autoAsignarBySKU"))
                {
                    articulo = _datos.articulos.FirstOrDefault(a => a.Sucursal_Id == sucursalId && !string.IsNullOrEmpty(sku) && string.Equals(a.Sku, sku, StringComparison.OrdinalIgnoreCase));
                    if (articulo != null && !string.IsNullOrEmpty(clave)) articulo.Clave = clave;
                }
                if (articulo == null && Bandera(ctx, "crearNoExistentes"))
                    _datos.articulos.Add(articulo = new Articulo { Id = _datos.articulos.Max(a => a.Id ?? 0) + 1, Empresa_Id = empresaId, Sucursal_Id = sucursalId, Clave = clave ?? "", Sku = sku, Nombre = nombre });
                if (articulo != null)
                {
                    articulo.Precio_Base = precio ?? articulo.Precio_Base;
                    articulo.Existencias = existencias ?? articulo.Existencias;
                    articulo.Fecha_Actualizacion = DateTime.Now;
                }
            }
            if (articulo == null) await Error(ctx, 404, "ARTICULO", $"No se encontro el articulo {(string.IsNullOrEmpty(clave) ? sku : clave)}");
            else await Responder(ctx, 200, articulo);
        }

        /// <summary>
        /// Applies the price only when Diferencia_Precio is set and the stock only when
        /// Diferencia_Existencia is set; with neither flag, both.
        /// </summary>
        public async Task ActualizarPorClave(HttpContext ctx, TokenIxvavikAPI sesion)
        {
            var art = await Leer<ArticuloSimple>(ctx);
            bool ambos = !art.Diferencia_Precio && !art.Diferencia_Existencia;
            await Actualizar(ctx, art.Empresa_Id ?? sesion.empresa_Id, art.Sucursal_Id, art.Clave, art.Sku, art.Nombre,
                ambos || art.Diferencia_Precio ? art.Precio : null, ambos || art.Diferencia_Existencia ? art.Existencias : null);
        }

        public async Task ActualizarPorSku(HttpContext ctx, TokenIxvavikAPI sesion)
        {
            var art = await Leer<Articulo>(ctx);
            await Actualizar(ctx, art.Empresa_Id ?? sesion.empresa_Id, art.Sucursal_Id, art.Clave, art.Sku, art.Nombre, art.Precio_Base, art.Existencias);
        }

        public Task Articulo(HttpContext ctx, TokenIxvavikAPI sesion)
        {
            int sucursalId = int.TryParse(Query(ctx, "sucursal_id"), out int s) ? s : 0;
            Articulo articulo;
            lock (_lock) articulo = _datos.articulos.FirstOrDefault(a => a.Sucursal_Id == sucursalId && !string.IsNullOrEmpty(a.Clave) && a.Clave == Query(ctx, "clave"));
            return articulo == null ? Error(ctx, 404, "ARTICULO", $"No se encontro el articulo {Query(ctx, "clave")}") : Responder(ctx, 200, articulo);
        }

        public Task Orden(HttpContext ctx, TokenIxvavikAPI sesion)
        {
            Venta venta;
            lock (_lock) venta = _datos.ventas.FirstOrDefault(v => v.Sucursal_Id.ToString() == Query(ctx, "sucursal_id") && v.No_Orden == Query(ctx, "no_orden"));
            return venta == null ? Error(ctx, 404, "VENTA", $"No se encontro la venta {Query(ctx, "no_orden")}") : Responder(ctx, 200, venta);
        }

        /// <summary>
        /// The branch's orders updated between fechaInicio and fechaFin; without conDetalle the lines
        /// are left out. 204 when there are none.
        /// </summary>
        public Task Ordenes(HttpContext ctx, TokenIxvavikAPI sesion)
        {
            DateTime inicio = DateTime.Parse(Query(ctx, "fechaInicio"), CultureInfo.InvariantCulture), fin = DateTime.Parse(Query(ctx, "fechaFin"), CultureInfo.InvariantCulture);
            List<Venta> ventas;
            lock (_lock)
                ventas = _datos.ventas.Where(v => v.Sucursal_Id.ToString() == Query(ctx, "sucursal_id") && v.Fecha_Orden_Actualizacion >= inicio && v.Fecha_Orden_Actualizacion <= fin)
                    .Select(v => JsonConvert.DeserializeObject<Venta>(JsonConvert.SerializeObject(v))).ToList();
            if (!Bandera(ctx, "conDetalle")) ventas.ForEach(v => v.Venta_Detalles = null);
            if (ventas.Count == 0)
            {
                ctx.Response.StatusCode = 204;
                return Task.CompletedTask;
            }
            return Responder(ctx, 200, ventas);
        }

        /// <summary>
        /// Stores the ERP folio on the order with that folio or id, replacing the one with the same
        /// ERP folio.
        /// </summary>
        public async Task Folio(HttpContext ctx, TokenIxvavikAPI sesion)
        {
            var documento = await Leer<DocumentoFoliosOrigen>(ctx);
            Venta venta;
            lock (_lock)
            {
                venta = _datos.ventas.FirstOrDefault(v => v.Folio == documento.Ixvavik_Folio || (documento.Ixvavik_Id != 0 && v.Id == documento.Ixvavik_Id));
                if (venta != null)
                {
                    venta.Documento_FoliosOrigen ??= new List<DocumentoFoliosOrigen>();
                    venta.Documento_FoliosOrigen.RemoveAll(d => d.Erp_Folio == documento.Erp_Folio);
                    documento.Id = (_datos.ventas.SelectMany(v => v.Documento_FoliosOrigen ?? new List<DocumentoFoliosOrigen>()).Max(d => d.Id) ?? 0) + 1;
                    venta.Documento_FoliosOrigen.Add(documento);
                }
            }
            if (venta == null) await Error(ctx, 404, "FOLIO", $"No se encontro la venta {documento.Ixvavik_Folio}");
            else await Responder(ctx, 200, documento);
        }

        public async Task Notificacion(HttpContext ctx, TokenIxvavikAPI sesion)
        {
            var aviso = await Leer<Dictionary<string, object>>(ctx);
            string mensaje = aviso.TryGetValue("Message", out var m) ? m?.ToString() : null;
            if (string.IsNullOrWhiteSpace(mensaje))
            {
                await Error(ctx, 400, "NOTIFICACION", "El mensaje es obligatorio");
                return;
            }
            lock (_lock) _notificaciones.Add(new { Tipo = ctx.Request.RouteValues["tipo"], SucursalId = aviso.GetValueOrDefault("SucursalId"), Message = mensaje, Fecha = DateTime.Now });
            await Responder(ctx, 200, new { Id = _notificaciones.Count });
        }
    }
}
