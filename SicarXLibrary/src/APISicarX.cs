/*
 * Wraps a remote ERP service behind the IAPIERP interface: it logs in, keeps an access token in
 * the shared config list, and turns GraphQL and REST calls into local models through a Conversor.
 * Most reads build a GraphQL query, send it through POST_GRAPH, and pass the typed result to
 * _Conversor. Every call gets its token from ValidarToken, which reuses ACCESS_TOKEN until it
 * expires and otherwise runs RefreshToken, then Login, then Account. Product queries splice
 * optional warehouse and price-list arguments into query templates by replacing placeholders.
 * Sales are posted as JSON over HttpClient, and cancelled sales are checked one folio at a time
 * before each cancel request.
 */
using Newtonsoft.Json;
using RestSharp;
using SharedIxvavik.Interfaces;
using SharedIxvavik.Library;
using SharedIxvavik.Models;
using SicarX.Models;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Microsoft.IdentityModel.Tokens;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GraphQL;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.SystemTextJson;

namespace SicarX.Library
{
    public class APISicarX : IAPIERP
    {
        /// <summary>
        /// Built in the constructor with this same instance, so conversions and API calls share one
        /// config list.
        /// </summary>
        private Conversor _Conversor;
        /// <summary>
        /// Shared config list: credentials, BRANCH_ID and price-list settings are read from it, and
        /// RefreshToken writes the new ACCESS_TOKEN and UPDATE_TOKEN back into it.
        /// </summary>
        private List<Config> _configs;

        /// <summary>
        /// Pause in milliseconds used after the account call, after the default price-list lookup,
        /// and before the single retry on HTTP 429.
        /// </summary>
        private readonly int _sleep = 1000;
        private readonly string URL = "https://api.sicarx.com";
        private readonly string URL_LOGIN = "https://7ew5wkc4jsnbb6ph2bd2r4o5540hqlea.lambda-url.us-east-1.on.aws/login/v1";

        /// <summary>
        /// The settings URL_API and URL_LOGIN, when present, replace the two hosts.
        /// </summary>
        public APISicarX(List<Config> configs)
        {
            this._configs = configs;
            // A non-empty URL_API or URL_LOGIN setting replaces the built-in host; an empty or
            // missing one keeps the default.
            if (!string.IsNullOrEmpty(Utils.GetValorTextByCfg(configs, "URL_API"))) URL = Utils.GetValorTextByCfg(configs, "URL_API");
            if (!string.IsNullOrEmpty(Utils.GetValorTextByCfg(configs, "URL_LOGIN"))) URL_LOGIN = Utils.GetValorTextByCfg(configs, "URL_LOGIN");
            // The converter gets both the configs and this API instance, so its conversions can
            // read settings and call back into this class.
            _Conversor = new Conversor(configs, this);
        }

        /// <summary>
        /// First login step: posts email and password to the account endpoint and returns the jwt
        /// field from the reply, which Login then exchanges for a branch token.
        /// </summary>
        private string Account(string email, string password)
        {
            try
            {
                Account account = new Account { email = email, password = password };

                using var client = new RestClient(URL_LOGIN);

                var request = new RestRequest("account", Method.Post);

                request.AddHeader("Content-Type", "application/json");

                request.AddParameter("application/json", JsonConvert.SerializeObject(account), ParameterType.RequestBody);

                // EXECUTE retries once when the service answers 429 Too Many Requests.
                RestResponse response = EXECUTE(client, request);

                // A reply other than 200 becomes an exception whose message GetError takes from
                // the error body.
                if (response.StatusCode == HttpStatusCode.OK)
                    return JsonConvert.DeserializeObject<AccountRes>(response.Content ?? "").jwt;
                else
                    throw new Exception(GetError(response));
            }
            finally
            {
                // Runs after success and after failure, so each account call costs at least one
                // second and back-to-back logins are spaced out.
                SLEEP(_sleep);
            }
        }

        /// <summary>
        /// Two-step login: Account returns a jwt, then that jwt and branchId are posted to the
        /// login endpoint. The access token used for all later calls comes back in a response
        /// header, not in the body.
        /// </summary>
        public string Login(string email, string password, int branchId = 0)
        {
            string tokenJWT = Account(email, password);

            if (string.IsNullOrEmpty(tokenJWT))
                throw new Exception("No se pudo obtener el token");

            LoginSicarX loginSicarX = new LoginSicarX { jwt = tokenJWT, branchId = branchId };

            using var client = new RestClient(URL_LOGIN);

            var request = new RestRequest("login", Method.Post);

            request.AddHeader("Content-Type", "application/json");

            request.AddParameter("application/json", JsonConvert.SerializeObject(loginSicarX), ParameterType.RequestBody);

            RestResponse response = EXECUTE(client, request);

            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception(GetError(response));

            // The header is matched by upper-casing its name, so "cAuth", "CAuth" or "CAUTH" all
            // count; only the first match is used.
            var cAuth = response.Headers?.Where(x => (x.Name ?? "").ToUpper() == "CAUTH")?.FirstOrDefault();

            if (cAuth == null)
                throw new Exception("No se pudo loguear");

            return cAuth.Value;
        }

        /// <summary>
        /// Gets a new token with the EMAIL, PASSWORD and BRANCH_ID settings and stores it in the
        /// shared configs. The stored password is hashed with SHA-512 before Login sends it.
        /// </summary>
        private string RefreshToken()
        {
            string email = Utils.GetValorTextByCfg(_configs, "EMAIL")!;
            string password = Utils.GetValorTextByCfg(_configs, "PASSWORD")!;

            // BRANCH_ID "12" gives 12; a missing or non-numeric value such as "abc" gives 0, which
            // Login sends as the branch.
            int branch_id = int.TryParse(Utils.GetValorTextByCfg(_configs, "BRANCH_ID"), out int _branch_id) ? _branch_id : 0;

            string accessToken = this.Login(email, Utils.CalcularSHA512(password), branch_id);
            if (string.IsNullOrEmpty(accessToken))
                throw new Exception("No se pudo loguear");

            // Both keys are written into the same list that GetConfigs returns, so a caller that
            // reads the configs afterwards sees the new token and the "S" flag.
            Utils.SetValorTextByCfg(_configs, "ACCESS_TOKEN", accessToken);
            Utils.SetValorTextByCfg(_configs, "UPDATE_TOKEN", "S");

            return accessToken;
        }

        /// <summary>
        /// Returns the cached ACCESS_TOKEN while its JWT expiry (ValidTo, UTC) is still in the
        /// future. Otherwise it logs in again. The token is only decoded to read the expiry; its
        /// signature is not checked here.
        /// </summary>
        private string ValidarToken()
        {
            string? accessToken = Utils.GetValorTextByCfg(_configs, "ACCESS_TOKEN")!;
            // An empty, missing or malformed token makes ReadJwtToken throw; the empty catch turns
            // that into a refresh instead of an error.
            try
            {
                JwtSecurityTokenHandler jwt = new JwtSecurityTokenHandler();
                SecurityToken securityToken = jwt.ReadJwtToken(accessToken);
                if (DateTime.UtcNow <= securityToken.ValidTo)
                    return accessToken!;

            }
            catch { }

            return RefreshToken();
        }

        public List<Config> GetConfigs()
        {
            return _configs;
        }

        /// <summary>
        /// Fetches the service's default price list. Its uuid is used as the fallback price list
        /// when the lista_precio_erp setting is empty.
        /// </summary>
        public PriceList PredeterminedPriceList()
        {

            GraphQLRequest request = new GraphQLRequest
            {
                Query = @"
                    query {
                        predeterminedPriceList {
                            descPrice
                            predetermined
                            searchId
                            created
                            modified
                            name
                            recalculateMode 
                            userModifierId 
                            parentId 
                            uuid
                        }
                    }",
                Variables = new { }
            };

            return POST_GRAPH<PredeterminedPriceList>(URL + $"/graph/v1/", request, nameof(PredeterminedPriceList)).predeterminedPriceList;
        }

        /// <summary>
        /// Same as PredeterminedPriceList but never throws: any failure is logged and "" is
        /// returned. A "" price list makes the product queries leave out their price-list
        /// arguments.
        /// </summary>
        private string GetPrecioIdPrincipal()
        {
            try
            {

                return PredeterminedPriceList().uuid;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "Error inesperado");
            }
            finally
            {
                // Runs on success and on failure, so each fallback lookup adds a one-second pause
                // before the product query that follows.
                SLEEP(_sleep);
            }

            return "";
        }

        public Lista_Precio GetPrecioPrincipal()
        {
            return _Conversor.ConvertPriceToPrecio(PredeterminedPriceList());
        }

        /// <summary>
        /// Same fields as PredeterminedPriceList, but for every price list; the converter maps the
        /// whole list to Lista_Precio.
        /// </summary>
        public List<Lista_Precio> GetListaDePrecios()
        {
            GraphQLRequest request = new GraphQLRequest
            {
                Query = @"
                    query {
                        priceLists {
                            descPrice
                            predetermined
                            searchId
                            created
                            modified
                            name
                            recalculateMode 
                            userModifierId 
                            parentId 
                            uuid
                        }
                    }",
                Variables = new { }
            };

            PriceLists priceLists = POST_GRAPH<PriceLists>(URL + $"/graph/v1/", request, nameof(GetListaDePrecios));

            return _Conversor.ConvertPriceToPrecio(priceLists.priceLists);
        }

        public List<Almacen> GetAlmacenes()
        {
            GraphQLRequest request = new GraphQLRequest
            {
                Query = @"
                    query {
                        warehouses {
                            id
                            name
                        }
                    }",
                Variables = new { }
            };

            WarehousesList warehouses = POST_GRAPH<WarehousesList>(URL + $"/graph/v1/", request, nameof(GetAlmacenes));

            return _Conversor.ConvertAlmacenes(warehouses.warehouses);
        }

        public List<CajaCobro> GetCajasCobro()
        {
            GraphQLRequest request = new GraphQLRequest
            {
                Query = @"
                    query {
                        cashRegisters {
                            name
                            uuid
                            deletable
                            inUse
                            status
                        }
                    }",
                Variables = new { }
            };

            CashRegistersList cashRegisters = POST_GRAPH<CashRegistersList>(URL + $"/graph/v1/", request, nameof(GetCajasCobro));

            return _Conversor.ConvertCajasCobro(cashRegisters.cashRegisters);
        }

        public List<FormaPago> GetFormasPago()
        {
            GraphQLRequest request = new GraphQLRequest
            {
                Query = @"
                    query {
                        paymentOptions {
                            banked
                            predetermined
                            paymentOptionId
                            status
                            claveSat
                        }
                    }",
                Variables = new { }
            };

            PaymentOptionsList paymentOptions = POST_GRAPH<PaymentOptionsList>(URL + $"/graph/v1/", request, nameof(GetFormasPago));

            return _Conversor.ConvertFormasPago(paymentOptions.paymentOptions);
        }

        /// <summary>
        /// Unlike the other queries, agent queries go to the agent catalogue endpoint instead of
        /// /graph/v1/. Returns null when the service finds no matching agent.
        /// </summary>
        public Agent? GetAgent(string uuid)
        {

            GraphQLRequest request = new GraphQLRequest
            {
                Query = @"
                    query($id: UUID!) {
                        agentId(id: $id, type: 1, status: 1) {
                            alias
                            emails
                            imageUrl
                            key
                            name
                            type
                            uuid
                            priceNumber
                        }
                    }",
                Variables = new { id = uuid }
            };

            return POST_GRAPH<AgentId>(URL + $"/agent/v1/catalogue/graphToSpecification", request, nameof(GetAgent)).agentId;
        }

        /// <summary>
        /// Collects all agents by paging in blocks of 100. The first page is requested without an
        /// offset; later pages pass offset 100, 200 and so on until hasNext is false.
        /// </summary>
        public List<Agent> GetAgents()
        {
            GraphQLRequest request = new GraphQLRequest
            {
                Query = @"
                    query {
                        agentsWithCredit(type: 1, status: 1, size: 100) {
                            hasNext
                            offset
                            elements {
                                alias
                                emails
                                imageUrl
                                key
                                name
                                type
                                uuid
                                priceNumber
                            }
                        }
                    }",
                Variables = new { }
            };


            var data = POST_GRAPH<AgentsWithCreditRes>(URL + $"/agent/v1/catalogue/graphToSpecification", request, nameof(GetAgents)).agentsWithCredit;

            // When everything fits in the first page, its elements are returned as they are, which
            // may be null if the service sent none.
            if (!data.hasNext)
                return data.elements;

            // Later page requests are spaced 750 ms apart.
            SLEEP(750);

            var sizeRequest = 100;
            int offset = 1;
            var allElements = data.elements ?? new List<Agent>();

            request = new GraphQLRequest
            {
                Query = @"
                    query($offset: String!) {
                        agentsWithCredit(type: 1, status: 1, size: 100, offset: $offset) {
                            hasNext
                            offset
                            elements {
                                alias
                                emails
                                imageUrl
                                key
                                name
                                type
                                uuid
                                priceNumber
                            }
                        }
                    }"
            };

            do
            {
                // The offset is sent as a string of a record count, not a page number. With 250
                // agents: the first call returns 100 with hasNext true, offset "100" returns 100
                // more with hasNext true, and offset "200" returns 50 with hasNext false, for 250
                // in total.
                request.Variables = new { offset = $"{sizeRequest * offset}" };
                data = POST_GRAPH<AgentsWithCreditRes>(URL + $"/agent/v1/catalogue/graphToSpecification", request, nameof(GetAgents)).agentsWithCredit;
                allElements.AddRange(data.elements ?? new List<Agent>());
                offset++;
                SLEEP(750);

            } while (data.hasNext);

            return allElements;
        }

        public List<ClienteVM> GetClientes()
        {
            return _Conversor.ConvertAgent(GetAgents());
        }

        /// <summary>
        /// One query fetches both unitList and taxList, and the response is deserialized straight
        /// into DatosExtraVenta with no conversion.
        /// </summary>
        public DatosExtraVenta GetDatosExtraVenta()
        {
            GraphQLRequest request = new GraphQLRequest
            {
                Query = @"
                    query {
                        unitList {
                            name
                            claveSat
                            shortName
                            uuid
                        }
                        taxList {
                            rate
                            claveSat
                            name
                            type
                            taxOnTaxId
                            uuid
                            automatic
                            local
                            taxOnTax
                            tras
                            order
                        }
                    }",
                Variables = new { }
            };


            return POST_GRAPH<DatosExtraVenta>(URL + $"/graph/v1/", request, nameof(GetDatosExtraVenta));
        }

        /// <summary>
        /// Plain REST GET that blocks on .Result. The raw token goes in the Authorization header
        /// without the Bearer prefix that the GraphQL calls use.
        /// </summary>
        public SelfUser GetSelfUser()
        {
            using HttpClient client = new();
            var request = new HttpRequestMessage(HttpMethod.Get, URL + "/company/v1/user/self");
            request.Headers.Add("Authorization", this.ValidarToken());
            using var response = client.SendAsync(request).Result;

            var result = response.Content.ReadAsStringAsync().Result;

            // EnsureSuccessStatusCode throws HttpRequestException for any non-2xx status. A 2xx
            // other than 200 reaches the else branch and throws with the response body.
            if (response.EnsureSuccessStatusCode().StatusCode == HttpStatusCode.OK)
                return JsonConvert.DeserializeObject<SelfUser>(result);
            else
                throw new Exception(result);
        }

        /// <summary>
        /// Fetches the mixer components of a parent product together with its mixers. The log label
        /// includes the clave, so a failed lookup can be traced to its product.
        /// </summary>
        public ProductMixerDetails GetProductDetails(string clave)
        {
            var request = new GraphQLRequest
            {
                Query = @"
        query($parentId: String!) {
            mixerDetails(parentId: $parentId) {
                products {
                    product {
                        available
                        stock
                        stockStatus
                        prices
                        description
                        sku
                        uuid
                        type
                        salesUnitUuid
                    }
                }
            }
            mixers(parents: [$parentId]) {
                mixers {
                    quantity
                    print
                    selections
                    id
                    parentId
                    productId
                }
            }
        }",
                Variables = new { parentId = clave }
            };

            // Any GraphQL error becomes an exception thrown by POST_GRAPH_TASK.
            return POST_GRAPH<ProductMixerDetails>(URL + $"/graph/v1/", request, "GetProductDetails/" + clave);
        }

        /// <summary>
        /// Looks up a product by uuid with its prices. Optional warehouse and price-list arguments
        /// are added to the query only when a value exists.
        /// </summary>
        public ProductList GetProductListByClave(string clave, string almacen = "", string priceListId = "")
        {
            // An empty or "0" warehouse falls back to the BRANCH_ID setting.
            almacen = string.IsNullOrEmpty(almacen) || almacen == "0" ? Utils.GetValorTextByCfg(_configs, "BRANCH_ID") : almacen;
            // Price list precedence: the argument, then the lista_precio_erp setting, then the
            // default list's uuid. That last step can yield "".
            priceListId = string.IsNullOrEmpty(priceListId) ? (!string.IsNullOrEmpty(Utils.GetValorTextByCfg(_configs, "lista_precio_erp")) ? Utils.GetValorTextByCfg(_configs, "lista_precio_erp") : GetPrecioIdPrincipal()) : priceListId;

            // Each pair holds a variable declaration for the query header and the argument that
            // uses it. Both are empty when there is no value, so the header and the arguments stay
            // consistent.
            var _warehouse = !string.IsNullOrEmpty(almacen) ? ", $warehouse: String!" : "";
            var WAREHOUSE = !string.IsNullOrEmpty(almacen) ? ", warehouse: $warehouse" : "";

            var _priceList = !string.IsNullOrEmpty(priceListId) ? ", $priceList: UUID!" : "";
            var PRICE_LIST = !string.IsNullOrEmpty(priceListId) ? ", priceListId: $priceList" : "";
            // products takes the argument as priceListId while pricesForProducts takes it as
            // priceList, so two argument strings are needed.
            var PRICE_LIST2 = !string.IsNullOrEmpty(priceListId) ? ", priceList: $priceList" : "";

            GraphQLRequest request = new GraphQLRequest
            {
                Query = @"
        query ($uuids: [String]![PRICE_LIST_UUID][WAREHOUSE_UUID]) {
            products(uuids: $uuids[$PRICE_LIST][$WAREHOUSE]) {
                available
                avgPurchasePrice
                minProfitPercentage
                stock
                waste
                weight
                autoWeigh
                bulk
                controlled
                favorite
                hidden
                lot
                saleable
                series
                stockStatus
                subscriptionAmount
                subscriptionUnit
                customsDocDate
                created
                modified
                prices
                compatibles
                skus
                tags
                categoryUuid
                claveSat
                customsDocNumber
                customsName
                departmentUuid
                description
                details
                imageUrl
                propertyAccount
                salesUnitUuid
                sku
                userModifierId
                uuid
                type
            }
            pricesForProducts(uuids: $uuids[$PRICE_LIST2]) {
                avgCostByUnit
                avgNetCostByUnit
                costByUnit
                margin1
                margin10
                margin2
                margin3
                margin4
                margin5
                margin6
                margin7
                margin8
                margin9
                netCostByUnit
                netPrice1
                netPrice10
                netPrice2
                netPrice3
                netPrice4
                netPrice5
                netPrice6
                netPrice7
                netPrice8
                netPrice9
                price1
                price10
                price2
                price3
                price4
                price5
                price6
                price7
                price8
                price9
                profit1
                profit10
                profit2
                profit3
                profit4
                profit5
                profit6
                profit7
                profit8
                profit9
                wholeSale1
                wholeSale10
                wholeSale2
                wholeSale3
                wholeSale4
                wholeSale5
                wholeSale6
                wholeSale7
                wholeSale8
                wholeSale9
                saleTaxes
                iso
                productUuid
                priceListUuid
            }
        }",
                Variables = new { uuids = new[] { clave }, priceList = priceListId, warehouse = almacen }
            };



            // Fills the placeholders. With almacen "3" and a price list set, the header becomes
            // "($uuids: [String]!, $priceList: UUID!, $warehouse: String!)" and products gets ",
            // priceListId: $priceList, warehouse: $warehouse".
            request.Query = request.Query
                .Replace("[PRICE_LIST_UUID]", _priceList)
                .Replace("[$PRICE_LIST]", PRICE_LIST)
                .Replace("[$PRICE_LIST2]", PRICE_LIST2)
                .Replace("[WAREHOUSE_UUID]", _warehouse)
                .Replace("[$WAREHOUSE]", WAREHOUSE);

            return POST_GRAPH<ProductList>(URL + $"/graph/v1/", request, nameof(GetProductListByClave));
        }

        /// <summary>
        /// Looks up a product, its stock and its prices by SKU, with optional warehouse and
        /// price-list arguments spliced in the same way as in GetProductListByClave.
        /// </summary>
        public ProductForSku GetProductListBySKU(string sku, string almacen = "", string priceListId = "")
        {
            // Unlike the lookup by clave, an empty or "0" warehouse does not fall back to
            // BRANCH_ID; the warehouse argument is left out.
            almacen = string.IsNullOrEmpty(almacen) || almacen == "0" ? "" : almacen;
            priceListId = string.IsNullOrEmpty(priceListId) ? (!string.IsNullOrEmpty(Utils.GetValorTextByCfg(_configs, "lista_precio_erp")) ? Utils.GetValorTextByCfg(_configs, "lista_precio_erp") : GetPrecioIdPrincipal()) : priceListId;

            var _warehouse = !string.IsNullOrEmpty(almacen) ? ", $warehouse: String!" : "";
            var WAREHOUSE = !string.IsNullOrEmpty(almacen) ? ", warehouse: $warehouse" : "";

            var _priceList = !string.IsNullOrEmpty(priceListId) ? ", $priceList: UUID!" : "";
            // Here the warehouse filter applies only to stockForSku and the price list only to
            // pricesBySku; productForSku always gets just the SKU.
            var PRICE_LIST = !string.IsNullOrEmpty(priceListId) ? ", priceList: $priceList" : "";
            GraphQLRequest request = new GraphQLRequest
            {
                Query = @"
        query ($sku: String![PRICE_LIST_UUID][WAREHOUSE_UUID]) {
            productForSku(sku: $sku) {
                available
                avgPurchasePrice
                minProfitPercentage
                stock
                waste
                weight
                autoWeigh
                bulk
                controlled
                favorite
                hidden
                lot
                saleable
                series
                stockStatus
                subscriptionAmount
                subscriptionUnit
                customsDocDate
                created
                modified
                prices
                compatibles
                skus
                tags
                categoryUuid
                claveSat
                customsDocNumber
                customsName
                departmentUuid
                description
                details
                imageUrl
                propertyAccount
                salesUnitUuid
                sku
                userModifierId
                uuid
                type
            }
            stockForSku(sku: $sku[$WAREHOUSE]) {
                available
                maxStock
                minStock
                stock
                lot
                series
                created
                lastEgressDatetime
                lastIngressDatetime
                lastSetDatetime
                localizations
                uuid
                warehouseId
                status
                localization1
                localization2
                localization3
            }
            pricesBySku(sku: $sku[$PRICE_LIST]) {
                avgCostByUnit
                avgNetCostByUnit
                costByUnit
                margin1
                margin10
                margin2
                margin3
                margin4
                margin5
                margin6
                margin7
                margin8
                margin9
                netCostByUnit
                netPrice1
                netPrice10
                netPrice2
                netPrice3
                netPrice4
                netPrice5
                netPrice6
                netPrice7
                netPrice8
                netPrice9
                price1
                price10
                price2
                price3
                price4
                price5
                price6
                price7
                price8
                price9
                profit1
                profit10
                profit2
                profit3
                profit4
                profit5
                profit6
                profit7
                profit8
                profit9
                wholeSale1
                wholeSale10
                wholeSale2
                wholeSale3
                wholeSale4
                wholeSale5
                wholeSale6
                wholeSale7
                wholeSale8
                wholeSale9
                saleTaxes
                iso
                productUuid
                priceListUuid
            }
        }",
                Variables = new { sku = sku, priceList = priceListId, warehouse = almacen }
            };

            request.Query = request.Query
                .Replace("[PRICE_LIST_UUID]", _priceList)
                .Replace("[$PRICE_LIST]", PRICE_LIST)
                .Replace("[WAREHOUSE_UUID]", _warehouse)
                .Replace("[$WAREHOUSE]", WAREHOUSE);

            return POST_GRAPH<ProductForSku>(URL + $"/graph/v1/", request, nameof(GetProductListBySKU));
        }

        /// <summary>
        /// Resolves the price list from the lista_precio_erp setting, or the default list's uuid,
        /// then converts the first product returned together with every price row.
        /// </summary>
        public Articulo GetArticuloByClave(string clave, string almacen = "0")
        {
            string priceListId = !string.IsNullOrEmpty(Utils.GetValorTextByCfg(_configs, "lista_precio_erp")) ? Utils.GetValorTextByCfg(_configs, "lista_precio_erp") : GetPrecioIdPrincipal();

            ProductList productList = GetProductListByClave(clave, almacen, priceListId);

            return _Conversor.ConvertProductToArticulo(productList.products?.FirstOrDefault(), productList.pricesForProducts, almacen, priceListId);
        }

        /// <summary>
        /// Tries the SKU lookup first. If no product comes back, it retries by treating the same
        /// string as a product uuid, and throws only when both lookups find nothing.
        /// </summary>
        public Articulo GetArticuloBySKU(string sku, string almacen = "0")
        {
            string priceListId = !string.IsNullOrEmpty(Utils.GetValorTextByCfg(_configs, "lista_precio_erp")) ? Utils.GetValorTextByCfg(_configs, "lista_precio_erp") : GetPrecioIdPrincipal();

            ProductForSku productList = GetProductListBySKU(sku, almacen, priceListId);
            // A null productForSku means the SKU did not match, and the fallback below runs.
            if (productList != null && productList.productForSku != null)
                return _Conversor.ConvertProductToArticulo(productList, almacen, priceListId);

            ProductList productListByClave = GetProductListByClave(sku, almacen, priceListId);

            if (productListByClave != null && productListByClave.products != null && productListByClave.products.Count() > 0)
                return _Conversor.ConvertProductToArticulo(productListByClave.products?.FirstOrDefault(), productListByClave.pricesForProducts, almacen, priceListId);
            else
                throw new Exception("Error al obtener el articulo " + sku);
        }

        /// <summary>
        /// Returns one page of products. offset is a page index that is multiplied by limit into a
        /// record offset. The query always filters with stock: 1 and creationOrder: 1.
        /// </summary>
        public List<Articulo> GetArticulos(string almacen = "0", DateTime? date = null, int limit = 25, int offset = 0)
        {
            // A limit below 1 becomes 25, so limit is always positive afterwards and the
            // offset/items arguments are always added below.
            limit = limit < 1 ? 25 : limit;

            almacen = string.IsNullOrEmpty(almacen) || almacen == "0" ? "" : almacen;
            string priceListId = !string.IsNullOrEmpty(Utils.GetValorTextByCfg(_configs, "lista_precio_erp")) ? Utils.GetValorTextByCfg(_configs, "lista_precio_erp") : GetPrecioIdPrincipal();

            // The numero_precio_erp setting selects the price number sent to the service. It is
            // used only together with a price list.
            string numero_precio = Utils.GetValorTextByCfg(_configs, "numero_precio_erp");

            //Definimos variables/Parametros
            var WAREHOUSE = !string.IsNullOrEmpty(almacen) ? ", warehouse: $warehouse" : "";
            var PRICE_LIST = !string.IsNullOrEmpty(priceListId) ? ", priceListId: $priceList" : "";
            var PRICE_NUMBER = !string.IsNullOrEmpty(priceListId) && !string.IsNullOrEmpty(numero_precio) ? ", priceNumber: $priceNumber" : "";
            // Because limit is at least 1 here, OFFSET is never empty.
            var OFFSET = limit > 0 ? ", offset: $offset, items: $items" : "";

            GraphQLRequest request = new GraphQLRequest
            {
                Query = @"
        query[QUERY] {
            productList(filter: { stock: 1, creationOrder: 1[$PRICE_LIST][$PRICE_NUMBER][$WAREHOUSE][$OFFSET] }) {
                available
                stock
                stockStatus
                prices
                description
                sku
                uuid
            }
        }",
                Variables = new { priceList = priceListId, priceNumber = int.TryParse(numero_precio, out int numberOut) ? numberOut : 1, warehouse = almacen, offset = (offset * limit).ToString(), items = limit }
            };

            // The header from GetQueryArticulos must declare exactly the variables that the filter
            // placeholders below bring in, so both use the same emptiness tests.
            request.Query = request.Query.Replace("[QUERY]", GetQueryArticulos(priceListId, numero_precio, almacen, limit));
            request.Query = request.Query.Replace("[$PRICE_LIST]", PRICE_LIST);
            request.Query = request.Query.Replace("[$PRICE_NUMBER]", PRICE_NUMBER);
            request.Query = request.Query.Replace("[$WAREHOUSE]", WAREHOUSE);
            request.Query = request.Query.Replace("[$OFFSET]", OFFSET);


            ProductList data = POST_GRAPH<ProductList>(URL + $"/graph/v1/", request, nameof(GetArticulos));

            return _Conversor.ConvertProductToArticulo(data.productList, almacen, priceListId);
        }

        /// <summary>
        /// Builds the variable header for GetArticulos from the same conditions used for its filter
        /// arguments. Example: warehouse "2", a price list, no price number and limit 25 give
        /// "($warehouse: String!, $priceList: String!, $offset: String!, $items: Int!)".
        /// </summary>
        private string GetQueryArticulos(string priceListId, string numeroPrecio, string warehouse, int limit)
        {
            var _offset = limit > 0 ? ", $offset: String!, $items: Int!" : "";

            if (!string.IsNullOrEmpty(warehouse) && !string.IsNullOrEmpty(priceListId))
            {
                // A price number is declared only when a price list is also present, matching
                // PRICE_NUMBER in GetArticulos.
                if (string.IsNullOrEmpty(numeroPrecio))
                    return "($warehouse: String!, $priceList: String!" + _offset + ")";
                else
                    return "($warehouse: String!, $priceList: String!, $priceNumber: Int!" + _offset + ")";
            }
            else if (!string.IsNullOrEmpty(warehouse))
                return "($warehouse: String!" + _offset + ")";
            else if (!string.IsNullOrEmpty(priceListId))
            {
                if (string.IsNullOrEmpty(numeroPrecio))
                    return "($priceList: String!" + _offset + ")";
                else
                    return "($priceList: String!, $priceNumber: Int!" + _offset + ")";
            }

            // With neither warehouse nor price list, only the paging variables are declared, or
            // nothing at all when limit is 0.
            return limit > 0 ? "($offset: String!, $items: Int!)" : "";
        }

        /// <summary>
        /// Sends a sale to the service, or cancels its folios when the converter reports status
        /// CANCELADO or CANCELADA. Returns the folio records produced by either path.
        /// </summary>
        public List<DocumentoFoliosOrigen> PostVenta(Venta venta)
        {
            if (_Conversor.GetStatus(venta) == "CANCELADO" || _Conversor.GetStatus(venta) == "CANCELADA")
                return CancelVenta(venta);

            Sale? sale = null;
            try
            {

                sale = _Conversor.ConvertVentaToSale(venta);
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "error ConvertVentaToSale");
                // Conversion failures are logged and then rethrown unchanged, so the caller still
                // sees the original exception.
                throw;
            }

            if (sale == null)
                throw new Exception("La venta " + venta.No_Orden + " no se pudo generar el formato de SICARX");

            return PostVenta(venta, sale);
        }

        /// <summary>
        /// Posts the converted sale as JSON with null properties left out. A 200 or 201 reply is
        /// turned into folio records by the converter.
        /// </summary>
        private List<DocumentoFoliosOrigen> PostVenta(Venta venta, Sale sale)
        {
            using HttpClient client = new HttpClient();
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, URL + "/sale/v1/sale");
            request.Headers.Add("Authorization", ValidarToken());
            request.Content = new StringContent(JsonConvert.SerializeObject(sale, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), null, "application/json");
            using HttpResponseMessage response = client.SendAsync(request).Result;
            var result = response.Content.ReadAsStringAsync().Result;

            // EnsureSuccessStatusCode throws for non-2xx statuses. A 2xx other than 200 or 201
            // throws with the response body followed by the payload that was sent.
            if (response.EnsureSuccessStatusCode().StatusCode == HttpStatusCode.OK || response.EnsureSuccessStatusCode().StatusCode == HttpStatusCode.Created)
                return _Conversor.ConvertSaleToDocumentoFolios(venta, JsonConvert.DeserializeObject<SaleRes>(result));
            else
                throw new Exception(result + "\n" + JsonConvert.SerializeObject(sale, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
        }

        /// <summary>
        /// Needs at least one folio. For each folio it reads the current remote status, cancels
        /// only if the sale is not already CANCELED, and marks the folio Cancelado. The input list
        /// is changed in place and returned.
        /// </summary>
        private List<DocumentoFoliosOrigen> CancelVenta(Venta venta)
        {
            if (venta.Documento_FoliosOrigen == null || venta.Documento_FoliosOrigen.Count() == 0)
                throw new Exception("La venta " + venta.No_Orden + " no cuenta con folios de SICARX");

            string branchId = Utils.GetValorTextByCfg(_configs, "BRANCH_ID");
            foreach (var folio in venta.Documento_FoliosOrigen)
            {
                SaleConsult saleConsult = GetSaleConsult(folio, branchId);

                if (saleConsult.status != "CANCELED")
                {
                    // A failed cancel stops the loop, so folios earlier in the list may already be
                    // cancelled remotely and marked while the later ones are not.
                    if (!CancelSale(new SaleCancel(saleConsult)))
                        throw new Exception("La venta " + venta.No_Orden + " con folio " + folio.Erp_Folio + " no se pudo cancelar en SICARX");
                }

                folio.Cancelado = true;
            }

            return venta.Documento_FoliosOrigen;
        }

        /// <summary>
        /// Returns true on 200 or 201. Any non-2xx status makes EnsureSuccessStatusCode throw
        /// rather than return false.
        /// </summary>
        private bool CancelSale(SaleCancel sale)
        {
            using HttpClient client = new HttpClient();
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, URL + "/documents/v1/sale/cancel");
            request.Headers.Add("Authorization", ValidarToken());

            request.Content = new StringContent(JsonConvert.SerializeObject(sale, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), null, "application/json");
            using HttpResponseMessage response = client.SendAsync(request).Result;

            return response.EnsureSuccessStatusCode().StatusCode == HttpStatusCode.OK || response.EnsureSuccessStatusCode().StatusCode == HttpStatusCode.Created;
        }

        /// <summary>
        /// Reads the generated document for a folio by its Erp_Id. CancelVenta uses its status to
        /// skip folios that are already cancelled and to build the cancel request.
        /// </summary>
        public SaleConsult GetSaleConsult(DocumentoFoliosOrigen folio, string branchId)
        {

            GraphQLRequest request = new GraphQLRequest
            {
                Query = @"
        query($objectId: String!, $branchId: Long!) {
            generatedV2(objectId: $objectId, branchId: $branchId) {
                id
                branchId
                uuid
                type
                serie
                folio
                serieFolio
                timeZone
                cashRegisterUuid
                userAccount
                userUuid
                userAlias
                total
                isoCurrency
                status
                decimals
                paymentId
                motivoCancelacion
            }
        }",
                Variables = new { objectId = folio.Erp_Id, branchId = long.TryParse(branchId, out long _branchId) ? _branchId : 0 }
            };

            return POST_GRAPH<SaleConsultRes>(URL + $"/document-graph/v1/graph-v2", request, nameof(GetSaleConsult)).generatedV2;
        }

        /// <summary>
        /// Synchronous wrapper: the async call runs on the thread pool and the caller blocks for
        /// its result, so the awaits inside do not try to resume on the caller's synchronization
        /// context.
        /// </summary>
        private T POST_GRAPH<T>(string endPoint, GraphQLRequest body, string endPointQuery)
        {
            return Task.Run(() => POST_GRAPH_TASK<T>(endPoint, body, endPointQuery)).ConfigureAwait(false).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Creates a GraphQL client for each call with a Bearer token from ValidarToken, which may
        /// log in again first. Errors returned by GraphQL are joined with newlines and thrown.
        /// Every failure is logged with the endpoint and the label, then rethrown.
        /// </summary>
        private async Task<T> POST_GRAPH_TASK<T>(string endPoint, GraphQLRequest body, string endPointQuery)
        {
            try
            {
                using var client = new GraphQLHttpClient(endPoint, new SystemTextJsonSerializer());
                client.HttpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", ValidarToken());

                var response = await client.SendQueryAsync<T>(body);

                // A reply can carry data and errors at once; any error makes the whole call fail.
                if (response.Errors != null && response.Errors.Count() > 0)
                    throw new Exception(string.Join("\n", response.Errors.ToList().Select(x => x.Message)));

                return response.Data;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "Error inesperado en POST_GRAPH - " + endPoint + " - " + endPointQuery);

                throw;
            }

        }

        private T POST_GRAPH<T>(string urlMetodo, string body = "")
        {
            RestResponse response = EXECUTE_REQUEST(Method.Post, urlMetodo, body);
            if ((response.StatusCode == HttpStatusCode.Unauthorized || (response.Content ?? "").Contains("\"message\": \"UNAUTHORIZED\"")) && !string.IsNullOrEmpty(RefreshToken()))
                response = EXECUTE_REQUEST(Method.Post, urlMetodo, body);

            if (response.StatusCode == HttpStatusCode.Created || response.StatusCode == HttpStatusCode.OK)
                return JsonConvert.DeserializeObject<T>(response.Content ?? "");
            else
                throw new Exception(GetError(response));
        }

        private RestResponse EXECUTE_REQUEST(Method method, String urlMetodo, String body = "")
        {
            using var client = new RestClient(URL);
            var request = new RestRequest(urlMetodo, method);

            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", Utils.GetValorTextByCfg(_configs, "ACCESS_TOKEN")!);

            if (!string.IsNullOrEmpty(body))
                request.AddStringBody(body, DataFormat.Json);

            return EXECUTE(client, request);
        }

        /// <summary>
        /// Retries only once: after a 429 it waits _sleep milliseconds, sends the same request
        /// again and returns that second response whatever its status.
        /// </summary>
        private RestResponse EXECUTE(RestClient restClient, RestRequest request)
        {
            var response = restClient.Execute(request);
            if (response.StatusCode == HttpStatusCode.TooManyRequests)
            {
                SLEEP(_sleep);
                response = restClient.Execute(request);
            }

            return response;
        }

        /// <summary>
        /// Returns the message taken from a ResponseError body. It falls back to the raw content
        /// when the body is not that JSON or the message is null, and gives "" when there is no
        /// content.
        /// </summary>
        private string GetError(RestResponse response)
        {
            string result = response.Content ?? "";
            try
            {
                return JsonConvert.DeserializeObject<ResponseError>(result)?.GetError() ?? result;
            }
            catch
            {
                return result;
            }
        }

        /// <summary>
        /// Blocks the calling thread; exceptions from Thread.Sleep, such as an interrupt or an
        /// out-of-range time, are swallowed so that a pause never fails the surrounding call.
        /// </summary>
        private void SLEEP(int time = 750)
        {
            try
            {
                Thread.Sleep(time);
            }
            catch { }
        }
    }


}
