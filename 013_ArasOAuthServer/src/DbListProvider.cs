/*
 * Fetches the list of database names from the configured DbListUrl with a GET request and turns
 * the XML body into names through the injected parser. SendRequestAsync owns the HTTP exchange,
 * and GetDbListAsync only parses what it returns. Transport failures and non-success status codes
 * both become HttpRequestException carrying a localized message built from the URL, a status code
 * and a reason.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;

namespace Aras.OAuth.Server
{
    internal class DbListProvider : IDbListProvider
    {
        private readonly AppConfiguration _appConfiguration;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IDbListResponseParser _dbListResponseParser;
        private readonly IStringLocalizer _stringLocalizer;

        public DbListProvider(AppConfiguration appConfiguration, IHttpClientFactory httpClientFactory, IDbListResponseParser dbListResponseParser, IStringLocalizer<DbListProvider> stringLocalizer)
        {
            _appConfiguration = appConfiguration;
            _httpClientFactory = httpClientFactory;
            _dbListResponseParser = dbListResponseParser;
            _stringLocalizer = stringLocalizer;
        }

        public async Task<IEnumerable<string>> GetDbListAsync()
        {
            var xmlResponseString = await SendRequestAsync();

            var result = _dbListResponseParser.Parse(xmlResponseString);
            return result;
        }

        private async Task<string> SendRequestAsync()
        {
            var dbListUrl = _appConfiguration.DbListUrl;
            // This request sets no headers, no timeout and no cancellation token, so it runs with
            // whatever the client named "InnovatorServerDbList" is configured with.
            using (var client = _httpClientFactory.CreateClient("InnovatorServerDbList"))
            {
                HttpResponseMessage response;
                try
                {
                    response = await client.GetAsync(dbListUrl);
                }
                catch (Exception ex)
                {
                    // Exceptions from GetAsync, e.g. a refused connection or a timeout, are
                    // reported as status 500 with the exception message and kept as the inner
                    // exception.
                    throw new HttpRequestException(GetLocalizedErrorMessage(dbListUrl, 500, ex.Message), ex);
                }

                if (!response.IsSuccessStatusCode)
                {
                    // A reachable server answering 404 yields a message containing 404 and its
                    // reason phrase.
                    throw new HttpRequestException(GetLocalizedErrorMessage(dbListUrl, (int)response.StatusCode, response.ReasonPhrase));
                }

                var responseString = await response.Content.ReadAsStringAsync();
                return responseString;
            }
        }

        /// <summary>
        /// Template placeholders are {0} URL, {1} status and {2} reason; invariant culture keeps
        /// the formatting independent of the UI culture.
        /// </summary>
        private string GetLocalizedErrorMessage(Uri requestUri, int statusCode, string reasonPhrase)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                _stringLocalizer["error.dblist_request_failed"],
                requestUri,
                statusCode,
                reasonPhrase);
        }
    }
}
