using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Client
{
    /// <summary>
    /// HTTP client of the Windows client Web Designer for the calls to the designer's server controllers.
    /// <para>
    /// The url of a call is given in parts. A call names either the whole address (server url, controller name,
    /// action and the route values), or only the action and the route values, and the server url and controller
    /// name of this client are put in front. A single part is a complete url and is used as it is.
    /// Action and route values are escaped; the route on the server is
    /// {prefix}/{controller}/{action}/{requestId}/{id}/{secondIdentifier}/{thirdIdentifier}.
    /// </para>
    /// Bodies are sent as JSON. The calls are synchronous.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SelratecHttpClient
    {
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Creates the client. Without an HttpClient, one with gzip/deflate decompression is created;
        /// a given HttpClient may carry a BaseAddress against which relative urls are resolved.
        /// </summary>
        public SelratecHttpClient(HttpClient httpClient = null)
        {
            _httpClient = httpClient ?? new HttpClient(new HttpClientHandler() { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate });
        }

        /// <summary>
        /// The url of the server up to the controller name, e.g. "http://server/WindowsClientWebDesigner/".
        /// </summary>
        public string ConnectionIp { get; set; }

        /// <summary>
        /// The name of the controller, e.g. "WindowsClientWebDesigner/".
        /// </summary>
        public string ControllerName { get; set; }

        /// <summary>
        /// The id of the designer session on the server.
        /// </summary>
        public Guid DesignerInstanceID { get; set; }

        /// <summary>
        /// Sends a GET request to the url made of the given parts.
        /// </summary>
        public SelratecHttpResponse Get(params string[] urlParts)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, BuildUrl(urlParts)));
        }

        /// <summary>
        /// Sends a POST request with the given object as JSON body to the url made of the given parts.
        /// </summary>
        public SelratecHttpResponse PostAsJson(object body, params string[] urlParts)
        {
            return Post(JsonConvert.SerializeObject(body), BuildUrl(urlParts), true);
        }

        /// <summary>
        /// Sends a POST request with the given body to the complete url; the body is sent as JSON or as plain text.
        /// </summary>
        public SelratecHttpResponse Post(string requestBody, string url, bool isJsonContent)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(requestBody ?? string.Empty, Encoding.UTF8, isJsonContent ? "application/json" : "text/plain")
            };

            return Send(request);
        }

        /// <summary>
        /// Joins the parts of a url. The parts start either with ConnectionIp and ControllerName, or with the action,
        /// in which case ConnectionIp and ControllerName are put in front. A single part is a complete url.
        /// </summary>
        internal string BuildUrl(string[] urlParts)
        {
            if (urlParts == null || urlParts.Length == 0)
            {
                throw new ArgumentException("No url given.", nameof(urlParts));
            }

            if (urlParts.Length == 1)
            {
                return urlParts[0];
            }

            string[] routeValues;
            if (urlParts[0] == ConnectionIp && urlParts[1] == ControllerName)
            {
                routeValues = urlParts.Skip(2).ToArray();
            }
            else
            {
                routeValues = urlParts;
            }

            var url = new StringBuilder();
            if (!string.IsNullOrEmpty(ConnectionIp))
            {
                url.Append(ConnectionIp.TrimEnd('/')).Append('/');
            }

            if (!string.IsNullOrEmpty(ControllerName))
            {
                url.Append(ControllerName.Trim('/')).Append('/');
            }

            url.Append(string.Join("/", routeValues.Select(value => Uri.EscapeDataString(value ?? string.Empty))));

            return url.ToString();
        }

        private SelratecHttpResponse Send(HttpRequestMessage request)
        {
            // run on the thread pool, so a caller with a synchronization context (a UI thread) cannot deadlock
            return Task.Run(() => SendAsync(request)).GetAwaiter().GetResult();
        }

        private async Task<SelratecHttpResponse> SendAsync(HttpRequestMessage request)
        {
            using (request)
            using (HttpResponseMessage response = await _httpClient.SendAsync(request).ConfigureAwait(false))
            {
                object body = IsTextContent(response.Content.Headers.ContentType)
                    ? await response.Content.ReadAsStringAsync().ConfigureAwait(false)
                    : await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                return new SelratecHttpResponse(response.StatusCode, body);
            }
        }

        /// <summary>
        /// Text, JSON and XML bodies are text; a body without content type is read as text as well.
        /// </summary>
        private static bool IsTextContent(MediaTypeHeaderValue contentType)
        {
            if (contentType?.MediaType == null)
            {
                return true;
            }

            string mediaType = contentType.MediaType.ToLowerInvariant();
            return mediaType.StartsWith("text/") || mediaType.Contains("json") || mediaType.Contains("xml");
        }
    }
}
