using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Aras.IOM.ServerExtensions.Authentication;

namespace Aras.Vault.Server.Utils
{
    // Wraps HttpClient functionality in an IDisposable interface, disposing HttpClient ensures that cookies are not reused between requests
    // (for example, to ensure that Aras SignOutUsers method works as expected)
    internal class HttpRequestService : IHttpRequestService
    {
        private IHttpClientFactory _httpClientFactory;
        private readonly HttpClient _httpClient;
        private readonly CookieContainer _container;

        /// <summary>
        /// Creates new instance of the <see cref="HttpRequestService"/>.
        /// </summary>
        public HttpRequestService(IHttpClientFactory httpClientFactory)
        {
            // Kept only so Clone can create further clients from the same named configuration.
            _httpClientFactory = httpClientFactory;
            _httpClient = _httpClientFactory.CreateClient("Aras.Vault.Server.InnovatorServerHttpClient");
            // Each service instance gets its own cookie container, so session cookies are not
            // shared with other instances.
            _container = new CookieContainer();
        }

        private HttpRequestService(HttpClient httpClient, CookieContainer container)
        {
            _httpClient = httpClient;
            _container = container;
        }

        /// <summary>
        /// Creates an instance of <see cref="HttpRequestService"/> with a new HttpClient that shares the cookie container.
        /// </summary>
        /// <returns>New instance of <see cref="HttpRequestService"/>.</returns>
        public HttpRequestService Clone()
        {
            var clone = new HttpRequestService(_httpClientFactory.CreateClient("Aras.Vault.Server.InnovatorServerHttpClient"), 
                _container);
            clone._httpClientFactory = _httpClientFactory;
            return clone;
        }

        public async Task<XmlDocument> SendRequestAsync(IRequestSender requestSender, Uri url, string aml, 
            IEnumerable<KeyValuePair<string, string>> headers)
        {
            // The sender receives a factory rather than a ready request, so it can build a new
            // HttpRequestMessage whenever it needs one; a message cannot be sent twice.
            var httpResponseMessage = await requestSender.GetResponseAsync(() =>
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, url)
                    {
                        Content = new StringContent(GetRequestContent(aml), Encoding.UTF8, "text/xml")
                    };

                    foreach (var header in headers)
                    {
                        request.Headers.Add(header.Key, header.Value);
                    }

                    // Cookies are attached per request from this instance's container, not through
                    // a handler shared by every client from the factory.
                    request.SetCookieContainer(_container);

                    return request;
                },
                async requestMessage =>
                {
                    var response = await _httpClient
                        .SendAsync(requestMessage)
                        .ConfigureAwait(false);
                    return response;
                })
            .ConfigureAwait(false);

            try
            {
                return await GetResponseAsXmlDocument(httpResponseMessage);
            }
            finally
            {
                // The response is disposed even when the body is not valid XML and LoadXml throws.
                httpResponseMessage?.Dispose();
            }
        }

        private static async Task<XmlDocument> GetResponseAsXmlDocument(HttpResponseMessage responseMessage)
        {
            var result = XmlUtils.CreateXmlDocument();

            // Vault server passed an empty body in a response, if an exception was thrown or a standard http status code was given.
            // For example "304 Not Modified" or "415 Unsupported Media Type" etc.
            if (responseMessage.Content != null)
            {
                using (var stream = await responseMessage.Content.ReadAsStreamAsync())
                using (var streamReader = new StreamReader(stream))
                {
                    var responseString = await streamReader.ReadToEndAsync();
                    // A non-empty body that is not well-formed XML throws here instead of yielding
                    // an empty document.
                    if (!string.IsNullOrEmpty(responseString))
                    {
                        result.LoadXml(responseString);
                    }
                }
            }

            return result;
        }

        private static string GetRequestContent(string aml)
        {
            // The comparison is ordinal and case-sensitive, so a body starting with whitespace or
            // "<?XML" gets a second declaration prepended.
            var body = aml.StartsWith("<?xml", StringComparison.Ordinal) ? aml : @"<?xml version='1.0' encoding='utf-8' ?>" + aml;
            return body;
        }

        public void Dispose()
        {
            // Disposing the client drops it together with the cookies sent through it; the shared
            // container still keeps them for clones.
            _httpClient?.Dispose();
        }
    }
}
