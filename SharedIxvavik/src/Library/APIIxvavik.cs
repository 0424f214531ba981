/*
 * Wraps the IXVAVIK REST API over RestSharp: each method builds a fresh client on the configured
 * API_URL, sends a JSON body or query parameters, and maps the HTTP status to a result, a null, or
 * an exception. Login trades the configured user and code for a token. The other calls
 * authenticate with the bearer value in Config.valor and scope the request with
 * Config.sucursal_api_id. Failed calls go through CreateException, which logs the response and
 * builds an APIIxvavikException from the parsed error body. The caller then throws it.
 */
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using SharedIxvavik.Interfaces;
using SharedIxvavik.Models;
using System;
using System.Collections.Generic;
using System.Net;

namespace SharedIxvavik.Library
{
    public class APIIxvavik : IAPIIxvavik
    {
        /// <summary>
        /// Every method reads API_URL from this object, so it must be non-null before any call,
        /// even though the constructor accepts null.
        /// </summary>
        private IxvavikAPIConfig _ixvavikAPIConfig;
        /// <summary>
        /// Used both as the logged text and as the exception message when the server gave no status
        /// or an empty body.
        /// </summary>
        private readonly string MESSAGE_NOT_CONECT_SERVER = "No se pudo conectar con el servidor IXVAVIK API";

        public APIIxvavik(IxvavikAPIConfig ixvavikAPIConfig = null)
        {
            _ixvavikAPIConfig = ixvavikAPIConfig;
        }

        /// <summary>
        /// The APIIxvavikException thrown below also passes through the catch, so it is logged a
        /// second time and then rethrown unchanged.
        /// </summary>
        public TokenIxvavikAPI Login()
        {
            try
            {
                // The body carries only the configured USER and CODE; no bearer header exists yet
                // because this call is what produces the token.
                string json = JsonConvert.SerializeObject(new UserIxvavikAPI(_ixvavikAPIConfig.USER, _ixvavikAPIConfig.CODE));
                using RestClient client = new RestClient(_ixvavikAPIConfig.API_URL);
                RestRequest request = new RestRequest("Login/Login", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", json, ParameterType.RequestBody);

                RestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                    return JsonConvert.DeserializeObject<TokenIxvavikAPI>(response.Content);

                throw CreateException("LOGIN", response);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Posts the user to the same base URL without any Authorization header and returns the
        /// server's copy of the saved user on 200.
        /// </summary>
        public ApiMeliUsuario Register(ApiMeliUsuario usuario)
        {
            try
            {
                string json = JsonConvert.SerializeObject(usuario);
                using RestClient client = new RestClient(_ixvavikAPIConfig.API_URL);
                RestRequest request = new RestRequest("Usuarios", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", json, ParameterType.RequestBody);

                RestResponse response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                    return JsonConvert.DeserializeObject<ApiMeliUsuario>(response.Content);

                throw CreateException("USUARIO", response);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Unlike the other calls, this one has no try/catch, so a failure while converting the
        /// Empresa or building the request reaches the caller unlogged.
        /// </summary>
        public bool TestConexion(Empresa empresa)
        {
            Config token = UtilsAPIService.ConvertEmpresaToConfigToken(empresa);
            using RestClient client = new RestClient(_ixvavikAPIConfig.API_URL);
            RestRequest request = new RestRequest($"Sucursales/GetListSucursales?paginas=0&totalXpagina=1");
            request.AddHeader("Authorization", $"Bearer {token.valor}");

            RestResponse response = client.Execute(request);

            // Only the status code is examined and the body is ignored; a missing connection
            // (status 0) or any error status simply yields false.
            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Looks up one sale by order number within the configured branch: null means not found,
        /// and an exception means a real failure.
        /// </summary>
        public Venta Get(Venta venta, Config config)
        {
            try
            {
                using RestClient client = new RestClient(_ixvavikAPIConfig.API_URL);
                RestRequest request = new RestRequest("Ventas/Orden");
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", $"Bearer {config.valor}");
                // For this GET request these parameters go into the query string, URL-encoded.
                request.AddParameter("no_orden", venta.No_Orden, true);
                request.AddParameter("sucursal_id", config.sucursal_api_id, true);

                RestResponse response = client.Execute(request);
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        return JsonConvert.DeserializeObject<Venta>(response.Content);
                    // Status 0 means RestSharp got no HTTP response at all, so this is a
                    // connection failure rather than a missing sale.
                    case 0:
                        throw CreateException("VENTA", response);
                    case HttpStatusCode.NoContent:
                        return null;
                    default:
                        // Some not-found replies come with an error status instead of 204; the
                        // lowercase body is searched for this phrase so they still map to null
                        // rather than an exception.
                        if ((response.Content ?? "").ToLower().Contains("no se encontro la venta"))
                            return null;
                        throw CreateException("VENTA", response);
                }

            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Returns sales of document type R updated from fechaInicial up to one day past the
        /// current local time. The result can be null as well as an empty list, so callers must
        /// handle both.
        /// </summary>
        public List<Venta> GetOrdenesRecibidas(DateTime fechaInicial, Config config)
        {
            try
            {
                using RestClient client = new RestClient(_ixvavikAPIConfig.API_URL);
                RestRequest request = new RestRequest("Ventas/GetListByFechaActualizacion");
                request.AddHeader("Authorization", $"Bearer {config.valor}");
                // Seconds are dropped by the format, so a start of 10:15:42 is sent as 10:15 and
                // the window can begin up to 59 seconds early.
                request.AddQueryParameter("fechaInicio", fechaInicial.ToString("yyyy-MM-dd HH:mm"), true);
                request.AddQueryParameter("fechaFin", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm"), true);
                request.AddQueryParameter("tipo_documento", "R", true);
                request.AddQueryParameter("conDetalle", "true", true);
                request.AddQueryParameter("sucursal_id", config.sucursal_api_id, true);

                RestResponse response = client.Execute(request);
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        return JsonConvert.DeserializeObject<List<Venta>>(response.Content);
                    case 0:
                        throw CreateException("VENTA", response);
                    // 204 and the not-found text both give null here, not an empty list.
                    case HttpStatusCode.NoContent:
                        return null;
                    default:
                        if ((response.Content ?? "").ToLower().Contains("no se encontro la venta"))
                            return null;
                        throw CreateException("VENTA", response);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Attaches an ERP folio document to a sale and returns nothing on success; any non-200
        /// reply throws a generic exception that carries no response details.
        /// </summary>
        public void POSTFolioSistemaOrigen(string ordenId, DocumentoFoliosOrigen document, Config config, bool ValidarFolio = false)
        {
            if (document == null)
                throw new Exception($"Error al generar el Documento folio de la venta {ordenId}");

            // When validation is requested, a folio already present on the sale is skipped with an
            // information log. Because the existence check returns false on any error, a failed
            // lookup still lets the POST go ahead.
            if (ValidarFolio && ExistFolioSistemaOrigen(ordenId, document, config))
            {
                Log.Logger.Information($"El folio {document.Erp_Folio} ya se encuentra registrado en la venta {ordenId}");
                return;
            }

            string json = JsonConvert.SerializeObject(document);
            using RestClient client = new RestClient(_ixvavikAPIConfig.API_URL);
            RestRequest request = new RestRequest("DocumentoFoliosOrigen", Method.Post);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", $"Bearer {config.valor}");
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            RestResponse response = client.Execute(request);

            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception($"Error al subir el Documento folio de la venta {ordenId}");
        }

        /// <summary>
        /// Fetches the sale with its detail and reports whether any attached origin document has
        /// the same Erp_Folio. Any exception is logged and treated as "not found".
        /// </summary>
        private bool ExistFolioSistemaOrigen(string ordenId, DocumentoFoliosOrigen document, Config config)
        {
            try
            {
                using RestClient client = new RestClient(_ixvavikAPIConfig.API_URL);
                RestRequest request = new RestRequest("Ventas/Orden");
                request.AddHeader("Authorization", $"Bearer {config.valor}");
                request.AddQueryParameter("no_orden", ordenId, true);
                request.AddQueryParameter("tipo_documento", "R", true);
                request.AddQueryParameter("conDetalle", "true", true);
                request.AddQueryParameter("sucursal_id", config.sucursal_api_id, true);
                RestResponse response = client.Execute(request);
                // The status code is not checked. An error body that does not parse as a Venta, or
                // a null body, throws here and lands in the catch, which gives false.
                Venta venta = JsonConvert.DeserializeObject<Venta>(response.Content);
                // Returns true only when the sale exists, has a folio list, and at least one
                // entry's Erp_Folio equals the document's.
                return venta?.Documento_FoliosOrigen != null && venta.Documento_FoliosOrigen.Exists(d => d.Erp_Folio == document.Erp_Folio);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
            }
            return false;
        }

        /// <summary>
        /// Updates price and stock by key for the given ERP, optionally creating missing articles.
        /// The caller's art is modified in place before it is sent.
        /// </summary>
        public Articulo Add(ArticuloSimple art, Config config, string erp, bool descarga = false, bool crearNoExistentes = true, bool autoAsignarBySKU = true)
        {
            try
            {
                art.Empresa_Id = config.empresa_id;
                art.Sucursal_Id = config.sucursal_api_id;
                // The unit cost is overwritten with the price on the caller's object, so any cost
                // it held is lost before serialization.
                art.Costo_Unidad = art.Precio;
                string json = JsonConvert.SerializeObject(art);
                using RestClient client = new RestClient(_ixvavikAPIConfig.API_URL);
                RestRequest request = new RestRequest("Articulos/ActualizarPrecioExistenciaByClave", Method.Put);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", $"Bearer {config.valor}");
                request.AddParameter("application/json", json, ParameterType.RequestBody);
                request.AddQueryParameter("erp", erp, true);
                request.AddQueryParameter("descarga", descarga, true);
                request.AddQueryParameter("crearNoExistentes", crearNoExistentes, true);
                request.AddQueryParameter("autoAsignarBySKU", autoAsignarBySKU, true);

                RestResponse response = client.Execute(request);
                // A 429 reply gets a single retry after a 2-second pause. If the retry is also
                // refused, that response falls through to the failure path below.
                if (response.StatusCode == HttpStatusCode.TooManyRequests)
                {
                    try
                    {
                        System.Threading.Thread.Sleep(2000);
                    }
                    catch { }
                    response = client.Execute(request);
                }
                if (response.StatusCode == HttpStatusCode.OK)
                    return JsonConvert.DeserializeObject<Articulo>(response.Content);

                // The status is recorded on the article for the caller. A missing response (0) is
                // recorded as BadRequest so the field always holds a real HTTP code.
                art.STATUS_CONNECTION = response.StatusCode == 0 ? HttpStatusCode.BadRequest : response.StatusCode;
                throw CreateException("ARTICULO", response, art);
            }
            finally
            {
                // This one-second pause runs on every exit, including after the exception above,
                // which spaces out consecutive article updates.
                try
                {
                    System.Threading.Thread.Sleep(1000);
                }
                catch { }
            }
        }

        /// <summary>
        /// Same update as the ArticuloSimple overload but matched by SKU: no erp parameter, no 429
        /// retry, and the cost is left as given. The one-second pause after each call still
        /// applies.
        /// </summary>
        public Articulo Add(Articulo art, Config config, bool descarga = false, bool crearNoExistentes = true, bool autoAsignarBySKU = true)
        {
            try
            {
                art.Empresa_Id = config.empresa_id;
                art.Sucursal_Id = config.sucursal_api_id;
                string json = JsonConvert.SerializeObject(art);
                using RestClient client = new RestClient(_ixvavikAPIConfig.API_URL);
                RestRequest request = new RestRequest("Articulos/ActualizarPrecioExistenciaBySKU", Method.Put);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", $"Bearer {config.valor}");
                request.AddParameter("application/json", json, ParameterType.RequestBody);
                request.AddQueryParameter("descarga", descarga, true);
                request.AddQueryParameter("crearNoExistentes", crearNoExistentes, true);
                request.AddQueryParameter("autoAsignarBySKU", autoAsignarBySKU, true);

                RestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                    return JsonConvert.DeserializeObject<Articulo>(response.Content);

                throw CreateException("ARTICULO", response);
            }
            finally
            {
                try
                {
                    System.Threading.Thread.Sleep(1000);
                }
                catch { }
            }
        }

        /// <summary>
        /// Finds an article by Clave within the configured branch and returns null when it is not
        /// found; the descarga argument is not sent.
        /// </summary>
        public Articulo Get(Articulo art, Config config, bool descarga = false)
        {
            try
            {
                // These assignments change the caller's object, but only clave and sucursal_id are
                // sent in the request.
                art.Empresa_Id = config.empresa_id;
                art.Sucursal_Id = config.sucursal_api_id;
                using RestClient client = new RestClient(_ixvavikAPIConfig.API_URL);
                RestRequest request = new RestRequest("Articulos/Clave");
                request.AddHeader("Authorization", $"Bearer {config.valor}");
                request.AddParameter("clave", art.Clave, true);
                request.AddParameter("sucursal_id", config.sucursal_api_id, true);

                RestResponse response = client.Execute(request);
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        return JsonConvert.DeserializeObject<Articulo>(response.Content);
                    case 0:
                        throw CreateException("ARTICULO", response);
                    case HttpStatusCode.NoContent:
                        return null;
                    default:
                        if ((response.Content ?? "").ToLower().Contains("no se encontro el articulo"))
                            return null;
                        throw CreateException("ARTICULO", response);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error inesperado");
                throw;
            }
        }

        /// <summary>
        /// Posts a branch message to a notification route chosen by tipo; for example, tipo
        /// "Ventas" targets "Ventas/Notificacion".
        /// </summary>
        public void SendNotificacion(string tipo, string msg, int sucursalId, Config config)
        {
            string json = JsonConvert.SerializeObject(new { SucursalId = sucursalId, Message = msg });
            using RestClient client = new RestClient(_ixvavikAPIConfig.API_URL);
            RestRequest request = new RestRequest(tipo + "/Notificacion", Method.Post);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", $"Bearer {config.valor}");
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            RestResponse response = client.Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
                return;
            // An error with an empty body is reported here with its status code, so
            // CreateException only sees replies that have content.
            if (string.IsNullOrEmpty(response.Content))
                throw new Exception($"Error al enviar la notificacion - {response.StatusCode}");
            throw CreateException("NOTIFICACION", response);
        }

        /// <summary>
        /// Builds the exception but does not throw it; every caller throws the returned value. It
        /// also logs the failure, adding the serialized item when one is given.
        /// </summary>
        private APIIxvavikException CreateException(string metodo, RestResponse response, object item = null)
        {
            try
            {
                // Status 0 or an empty body gives the fixed connection message, because there is
                // no error payload to parse.
                if (string.IsNullOrEmpty(response.Content) || response.StatusCode == 0)
                {
                    Log.Logger.Error(item == null ? MESSAGE_NOT_CONECT_SERVER : MESSAGE_NOT_CONECT_SERVER + "\n" + JsonConvert.SerializeObject(item), $"Error inesperado en {metodo}");
                    return new APIIxvavikException(metodo, MESSAGE_NOT_CONECT_SERVER, response.StatusCode);
                }
                Log.Logger.Error(item == null ? response.Content : response.Content + "\n" + JsonConvert.SerializeObject(item), $"Error inesperado en {metodo}");
                // The body is matched case-insensitively on "errors": it is read as the
                // validation-error shape, and its messages are joined one per line.
                if (response.Content.ToLower().Contains("errors"))
                    return new APIIxvavikException(metodo, String.Join("\n", JsonConvert.DeserializeObject<ErrorResponseValid>(response.Content).GetErrors()), response.StatusCode);
                // Any other body is read as the general error shape, and its MENSAJES are joined
                // one per line.
                return new APIIxvavikException(metodo, String.Join("\n", JsonConvert.DeserializeObject<ErrorResponse>(response.Content).MENSAJES), response.StatusCode);
            }
            catch (Exception ex)
            {
                // A body that is not JSON, or that lacks the expected fields, throws during
                // parsing and ends up here; the raw content then becomes the message below.
                Log.Logger.Error(ex, "Error inesperado");
            }
            return new APIIxvavikException(metodo, response.Content ?? MESSAGE_NOT_CONECT_SERVER, response.StatusCode);
        }
    }
}
