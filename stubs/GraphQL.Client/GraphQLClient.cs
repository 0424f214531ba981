// Stand-in for the GraphQL.Client and GraphQL.Client.Serializer.SystemTextJson packages, which NuGet
// does not serve here: only the members APISicarX calls. It POSTs {query, variables} as JSON and
// reads {data, errors} with System.Text.Json.
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace GraphQL
{
    public class GraphQLRequest
    {
        public string Query { get; set; }
        public object Variables { get; set; }
    }

    public class GraphQLError
    {
        public string Message { get; set; }
    }

    public class GraphQLResponse<T>
    {
        public T Data { get; set; }
        public GraphQLError[] Errors { get; set; }
    }
}

namespace GraphQL.Client.Serializer.SystemTextJson
{
    public class SystemTextJsonSerializer
    {
        private readonly JsonSerializerOptions _options = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        public string SerializeRequest(GraphQLRequest request) => JsonSerializer.Serialize(request, _options);

        public GraphQLResponse<T> DeserializeResponse<T>(string json) => JsonSerializer.Deserialize<GraphQLResponse<T>>(json, _options);
    }
}

namespace GraphQL.Client.Http
{
    using GraphQL.Client.Serializer.SystemTextJson;

    public class GraphQLHttpClient : IDisposable
    {
        private readonly string _endPoint;
        private readonly SystemTextJsonSerializer _serializer;

        public HttpClient HttpClient { get; } = new HttpClient();

        public GraphQLHttpClient(string endPoint, SystemTextJsonSerializer serializer)
        {
            _endPoint = endPoint;
            _serializer = serializer;
        }

        /// <summary>
        /// A non-success status throws with the body; a success returns data and errors as sent.
        /// </summary>
        public async Task<GraphQLResponse<T>> SendQueryAsync<T>(GraphQLRequest request)
        {
            var content = new StringContent(_serializer.SerializeRequest(request), Encoding.UTF8, "application/json");
            using var response = await HttpClient.PostAsync(_endPoint, content);
            string body = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"{(int)response.StatusCode} {response.StatusCode}: {body}", null, response.StatusCode);
            return _serializer.DeserializeResponse<T>(body);
        }

        public void Dispose() => HttpClient.Dispose();
    }
}
