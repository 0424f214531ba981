// Stand-in for the SicarX cloud (the ERP's API and its sign-in), started on 127.0.0.1 for the tests
// and the example. It answers the endpoints APISicarX calls from its data file (sicarx.json) and keeps
// the sales it is sent in memory. It finds the GraphQL root fields and their arguments; it is not a
// GraphQL engine.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SicarXStandIn
{
    public static class Program
    {
        public static void Main(string[] args) => Crear(args).Run();

        /// <summary>
        /// --urls sets where it listens (http://127.0.0.1:5081 by default), --datos the data file.
        /// </summary>
        public static WebApplication Crear(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5081");
            var app = builder.Build();
            var nube = new Nube(builder.Configuration["datos"] ?? Path.Combine(AppContext.BaseDirectory, "sicarx.json"));

            app.MapPost("/login/v1/account", async ctx => await nube.Account(ctx));
            app.MapPost("/login/v1/login", async ctx => await nube.Login(ctx));
            app.MapPost("/graph/v1/", async ctx => await nube.Graph(ctx));
            app.MapPost("/agent/v1/catalogue/graphToSpecification", async ctx => await nube.Graph(ctx));
            app.MapPost("/document-graph/v1/graph-v2", async ctx => await nube.Graph(ctx));
            app.MapGet("/company/v1/user/self", async ctx => await nube.Self(ctx));
            app.MapPost("/sale/v1/sale", async ctx => await nube.Sale(ctx));
            app.MapPost("/documents/v1/sale/cancel", async ctx => await nube.Cancel(ctx));
            return app;
        }
    }

    public class Nube
    {
        private readonly JsonObject _datos;
        private readonly HashSet<string> _jwts = new HashSet<string>();
        private readonly List<JsonObject> _ventas = new List<JsonObject>();
        private readonly object _lock = new object();

        public Nube(string archivo)
        {
            _datos = JsonNode.Parse(File.ReadAllText(archivo)).AsObject();
        }

        private JsonArray Lista(string nombre) => _datos[nombre].AsArray();

        private static async Task<JsonObject> Cuerpo(HttpContext ctx) => JsonNode.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync())?.AsObject() ?? new JsonObject();

        private static Task Responder(HttpContext ctx, int status, JsonNode cuerpo)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            return ctx.Response.WriteAsync(cuerpo?.ToJsonString() ?? "null");
        }

        private static Task Error(HttpContext ctx, int status, string mensaje) => Responder(ctx, status, new JsonObject { ["message"] = mensaje });

        private static string Sha512(string texto) => Convert.ToHexString(SHA512.HashData(Encoding.UTF8.GetBytes(texto))).ToLower();

        public async Task Account(HttpContext ctx)
        {
            var cuerpo = await Cuerpo(ctx);
            var cuenta = _datos["cuenta"];
            if (!string.Equals((string)cuerpo["email"], (string)cuenta["email"], StringComparison.OrdinalIgnoreCase) || (string)cuerpo["password"] != Sha512((string)cuenta["password"]))
            {
                await Error(ctx, 401, "Usuario o contrasena incorrectos");
                return;
            }
            string jwt = Guid.NewGuid().ToString("N");
            lock (_lock) _jwts.Add(jwt);
            await Responder(ctx, 200, new JsonObject { ["jwt"] = jwt });
        }

        /// <summary>
        /// Trades the account's jwt and a known branch (0: none chosen) for a session JWT, sent in
        /// the CAUTH header.
        /// </summary>
        public async Task Login(HttpContext ctx)
        {
            var cuerpo = await Cuerpo(ctx);
            int branchId = (int?)cuerpo["branchId"] ?? 0;
            bool conocido;
            lock (_lock) conocido = _jwts.Contains((string)cuerpo["jwt"] ?? "");
            if (!conocido || (branchId != 0 && !Lista("sucursales").Any(s => (int)s == branchId)))
            {
                await Error(ctx, 401, conocido ? $"La sucursal {branchId} no existe" : "UNAUTHORIZED");
                return;
            }
            var expira = DateTime.UtcNow.AddMinutes((int)_datos["tokenMinutos"]);
            string token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken("sicarx-standin", (string)_datos["usuario"]["uuid"], new[] { new Claim("branchId", branchId.ToString()), new Claim("jti", Guid.NewGuid().ToString()) }, DateTime.UtcNow.AddMinutes(-1), expira));
            ctx.Response.Headers["CAUTH"] = token;
            await Responder(ctx, 200, new JsonObject { ["branchId"] = branchId });
        }

        /// <summary>
        /// True for a session token this stand-in issued (also before a restart) that is still in
        /// force, given raw or after "Bearer ".
        /// </summary>
        private bool Autorizado(HttpContext ctx)
        {
            string token = ctx.Request.Headers.Authorization.ToString();
            token = token.StartsWith("Bearer ") ? token.Substring(7) : token;
            var handler = new JwtSecurityTokenHandler();
            if (!handler.CanReadToken(token)) return false;
            var jwt = handler.ReadJwtToken(token);
            return jwt.Issuer == "sicarx-standin" && jwt.ValidTo > DateTime.UtcNow;
        }

        public async Task Self(HttpContext ctx)
        {
            if (!Autorizado(ctx)) { await Error(ctx, 401, "UNAUTHORIZED"); return; }
            await Responder(ctx, 200, _datos["usuario"].DeepClone());
        }

        /// <summary>
        /// Stores a sale whose products all exist, with a new id and folio.
        /// </summary>
        public async Task Sale(HttpContext ctx)
        {
            if (!Autorizado(ctx)) { await Error(ctx, 401, "UNAUTHORIZED"); return; }
            var venta = await Cuerpo(ctx);
            var productos = venta["products"]?.AsArray() ?? new JsonArray();
            var desconocido = productos.Select(p => (string)p["productUuid"]).FirstOrDefault(uuid => Producto(uuid) == null);
            if (productos.Count == 0 || desconocido != null)
            {
                await Error(ctx, 400, productos.Count == 0 ? "La venta no tiene productos" : $"El producto {desconocido} no existe");
                return;
            }
            JsonObject guardada;
            lock (_lock)
            {
                guardada = new JsonObject { ["id"] = 1000L + _ventas.Count + 1, ["branchId"] = venta["branchId"]?.DeepClone(), ["uuid"] = Guid.NewGuid().ToString(), ["type"] = 1, ["serie"] = "V", ["folio"] = _ventas.Count + 1L, ["total"] = venta["total"]?.DeepClone(), ["userUuid"] = venta["userUuid"]?.DeepClone(), ["status"] = "ACTIVE", ["products"] = productos.DeepClone() };
                guardada["serieFolio"] = $"V-{guardada["folio"]}";
                _ventas.Add(guardada);
            }
            await Responder(ctx, 201, guardada.DeepClone());
        }

        public async Task Cancel(HttpContext ctx)
        {
            if (!Autorizado(ctx)) { await Error(ctx, 401, "UNAUTHORIZED"); return; }
            long id = (long?)(await Cuerpo(ctx))["id"] ?? 0;
            JsonObject venta;
            lock (_lock)
            {
                venta = _ventas.FirstOrDefault(v => (long)v["id"] == id);
                if (venta != null) venta["status"] = "CANCELED";
            }
            if (venta == null) await Error(ctx, 404, $"La venta {id} no existe");
            else await Responder(ctx, 200, new JsonObject { ["id"] = id, ["status"] = "CANCELED" });
        }

        /// <summary>
        /// Answers each root field of the query from the data and the arguments, the variables
        /// standing for the $names the query uses.
        /// </summary>
        public async Task Graph(HttpContext ctx)
        {
            if (!Autorizado(ctx)) { await Error(ctx, 401, "UNAUTHORIZED"); return; }
            var cuerpo = await Cuerpo(ctx);
            string query = (string)cuerpo["query"] ?? "";
            var variables = cuerpo["variables"] as JsonObject ?? new JsonObject();
            var data = new JsonObject();
            var errors = new JsonArray();
            foreach (var (campo, argumentos) in CamposRaiz(query))
            {
                Func<string, JsonNode> arg = nombre => Argumento(argumentos, nombre, variables);
                try { data[campo] = Resolver(campo, arg); }
                catch (Exception ex) { data[campo] = null; errors.Add(new JsonObject { ["message"] = ex.Message, ["path"] = new JsonArray(campo) }); }
            }
            var respuesta = new JsonObject { ["data"] = data };
            if (errors.Count > 0) respuesta["errors"] = errors;
            await Responder(ctx, 200, respuesta);
        }

        /// <summary>
        /// The fields at the first level of the selection, with the text of their arguments.
        /// </summary>
        private static List<(string, string)> CamposRaiz(string query)
        {
            var campos = new List<(string, string)>();
            int llaves = 0;
            // In GraphQL an alias such as "a: products(...)" names the field in the answer. Here
            // the alias is taken as a root field of its own and gets an unknown-field error, while
            // the real field is answered under its own name. A fragment spread such as "...Datos"
            // is read as a root field named after the fragment.
            for (int i = 0; i < query.Length; i++)
            {
                char c = query[i];
                if (c == '(') i = Cerrar(query, i);
                else if (c == '{') llaves++;
                else if (c == '}') llaves--;
                else if (llaves == 1 && char.IsLetter(c))
                {
                    int fin = i;
                    while (fin < query.Length && (char.IsLetterOrDigit(query[fin]) || query[fin] == '_')) fin++;
                    int sig = fin;
                    while (sig < query.Length && char.IsWhiteSpace(query[sig])) sig++;
                    string argumentos = sig < query.Length && query[sig] == '(' ? query.Substring(sig, Cerrar(query, sig) - sig + 1) : "";
                    campos.Add((query.Substring(i, fin - i), argumentos));
                    i = sig + argumentos.Length - 1;
                }
            }
            return campos;
        }

        private static int Cerrar(string texto, int abre)
        {
            int nivel = 0;
            for (int i = abre; i < texto.Length; i++)
            {
                if (texto[i] == '(') nivel++;
                else if (texto[i] == ')' && --nivel == 0) return i;
            }
            return texto.Length - 1;
        }

        /// <summary>
        /// The value of "nombre: valor" in the arguments: a $variable, a quoted string or a literal.
        /// </summary>
        private static JsonNode Argumento(string argumentos, string nombre, JsonObject variables)
        {
            var m = Regex.Match(argumentos, $@"\b{nombre}\s*:\s*\[?\s*(\$\w+|""[^""]*""|[\w.-]+)");
            if (!m.Success) return null;
            string valor = m.Groups[1].Value;
            if (valor.StartsWith("$")) return variables[valor.Substring(1)]?.DeepClone();
            return valor.StartsWith("\"") ? JsonValue.Create(valor.Trim('"')) : JsonValue.Create(valor);
        }

        private static string Texto(JsonNode nodo) => nodo == null ? null : nodo.GetValueKind() == System.Text.Json.JsonValueKind.String ? (string)nodo : nodo.ToJsonString();

        private static int Entero(JsonNode nodo, int defecto) => int.TryParse(Texto(nodo), out int n) ? n : defecto;

        private JsonObject Producto(string uuid) => Lista("productos").FirstOrDefault(p => (string)p["uuid"] == uuid)?.AsObject();

        private JsonObject ProductoPorSku(string sku) => Lista("productos").FirstOrDefault(p => string.Equals((string)p["sku"], sku, StringComparison.OrdinalIgnoreCase))?.AsObject();

        private string ListaPrecio(JsonNode lista) => string.IsNullOrEmpty(Texto(lista)) ? (string)Lista("listasPrecio").First(l => (bool)l["predetermined"])["uuid"] : Texto(lista);

        private static decimal Existencia(JsonObject producto, string almacen) =>
            producto["existencias"].AsObject().Where(e => string.IsNullOrEmpty(almacen) || e.Key == almacen).Sum(e => (decimal)e.Value);

        private JsonArray Precios(JsonObject producto, JsonNode lista) => producto["precios"][ListaPrecio(lista)]?.DeepClone().AsArray() ?? new JsonArray();

        private JsonObject ProductoRespuesta(JsonObject producto, JsonNode lista, JsonNode almacen)
        {
            decimal stock = Existencia(producto, Texto(almacen));
            return new JsonObject
            {
                ["uuid"] = (string)producto["uuid"], ["sku"] = (string)producto["sku"], ["description"] = (string)producto["description"], ["claveSat"] = (string)producto["claveSat"],
                ["salesUnitUuid"] = (string)producto["salesUnitUuid"], ["type"] = (int)producto["type"], ["stock"] = stock, ["available"] = stock, ["stockStatus"] = stock > 0 ? 1 : 0,
                ["prices"] = Precios(producto, lista)
            };
        }

        private JsonObject PreciosRespuesta(JsonObject producto, JsonNode lista)
        {
            var precios = new JsonObject { ["productUuid"] = (string)producto["uuid"], ["priceListUuid"] = ListaPrecio(lista) };
            var valores = Precios(producto, lista);
            for (int i = 0; i < 10; i++) precios[$"price{i + 1}"] = i < valores.Count ? valores[i].DeepClone() : 0;
            return precios;
        }

        private JsonNode Resolver(string campo, Func<string, JsonNode> arg)
        {
            switch (campo)
            {
                case "predeterminedPriceList": return Lista("listasPrecio").First(l => (bool)l["predetermined"]).DeepClone();
                case "priceLists": return Lista("listasPrecio").DeepClone();
                case "warehouses": return Lista("almacenes").DeepClone();
                case "cashRegisters": return Lista("cajas").DeepClone();
                case "paymentOptions": return Lista("formasPago").DeepClone();
                case "unitList": return Lista("unidades").DeepClone();
                case "taxList": return Lista("impuestos").DeepClone();
                case "agentId":
                    return Lista("agentes").FirstOrDefault(a => (string)a["uuid"] == Texto(arg("id")))?.DeepClone() ?? throw new Exception($"No existe el agente {Texto(arg("id"))}");
                case "agentsWithCredit":
                    {
                        int size = Entero(arg("size"), 100), offset = Entero(arg("offset"), 0);
                        var agentes = Lista("agentes");
                        return new JsonObject { ["hasNext"] = offset + size < agentes.Count, ["offset"] = offset.ToString(), ["elements"] = new JsonArray(agentes.Skip(offset).Take(size).Select(a => a.DeepClone()).ToArray()) };
                    }
                case "products":
                    return new JsonArray(UuidsProductos(arg("uuids")).Select(p => (JsonNode)ProductoRespuesta(p, arg("priceListId"), arg("warehouse"))).ToArray());
                case "pricesForProducts":
                    return new JsonArray(UuidsProductos(arg("uuids")).Select(p => (JsonNode)PreciosRespuesta(p, arg("priceList"))).ToArray());
                case "productList":
                    {
                        int offset = Entero(arg("offset"), 0), items = Entero(arg("items"), int.MaxValue);
                        return new JsonArray(Lista("productos").Skip(offset).Take(items).Select(p => (JsonNode)ProductoRespuesta(p.AsObject(), arg("priceListId"), arg("warehouse"))).ToArray());
                    }
                case "productForSku":
                    {
                        var producto = ProductoPorSku(Texto(arg("sku")));
                        return producto == null ? null : ProductoRespuesta(producto, null, null);
                    }
                case "stockForSku":
                    {
                        var producto = ProductoPorSku(Texto(arg("sku")));
                        string almacen = Texto(arg("warehouse"));
                        return producto == null ? new JsonArray() : new JsonArray(producto["existencias"].AsObject().Where(e => string.IsNullOrEmpty(almacen) || e.Key == almacen)
                            .Select(e => (JsonNode)new JsonObject { ["warehouseId"] = int.Parse(e.Key), ["stock"] = e.Value.DeepClone(), ["available"] = e.Value.DeepClone() }).ToArray());
                    }
                case "pricesBySku":
                    {
                        var producto = ProductoPorSku(Texto(arg("sku")));
                        return producto == null ? new JsonArray() : new JsonArray(PreciosRespuesta(producto, arg("priceList")));
                    }
                case "mixerDetails":
                    {
                        var padre = Producto(Texto(arg("parentId"))) ?? throw new Exception($"No existe el producto {Texto(arg("parentId"))}");
                        return new JsonObject { ["products"] = new JsonArray(padre["componentes"].AsArray().Select(c => (JsonNode)new JsonObject { ["product"] = ProductoRespuesta(Producto((string)c["productId"]), null, null) }).ToArray()) };
                    }
                case "mixers":
                    {
                        var padre = Producto(Texto(arg("parents")));
                        var componentes = padre?["componentes"].AsArray() ?? new JsonArray();
                        return new JsonObject { ["mixers"] = new JsonArray(componentes.Select((c, i) => (JsonNode)new JsonObject { ["id"] = i + 1, ["parentId"] = (string)padre["uuid"], ["productId"] = (string)c["productId"], ["quantity"] = c["quantity"].DeepClone(), ["print"] = true }).ToArray()) };
                    }
                case "generatedV2":
                    {
                        long id = long.TryParse(Texto(arg("objectId")), out long n) ? n : 0;
                        lock (_lock)
                        {
                            var venta = _ventas.FirstOrDefault(v => (long)v["id"] == id && (long?)v["branchId"] == (long?)arg("branchId")) ?? throw new Exception($"No existe el documento {id}");
                            var consulta = venta.DeepClone().AsObject();
                            consulta.Remove("products");
                            return consulta;
                        }
                    }
                default: throw new Exception($"Campo desconocido: {campo}");
            }
        }

        private IEnumerable<JsonObject> UuidsProductos(JsonNode uuids)
        {
            var lista = uuids as JsonArray ?? new JsonArray(uuids?.DeepClone());
            return lista.Select(u => Producto(Texto(u))).Where(p => p != null);
        }
    }
}
