/*
 * Checks a user's name, password value and database against the server at the configured
 * AuthenticateUrl. AuthenticateAsync posts a request whose headers carry the URL-encoded
 * credentials, the caller's remote IP and the current UI culture. A bearer token generated for the
 * "InnovatorServer:Authenticate" purpose is added as well, and the response body then goes to the
 * response validator. The request reads the current HTTP context for both the client IP and the
 * cancellation token, so it needs an active incoming request. Transport failures and non-success
 * status codes both surface as HttpRequestException with a localized message.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Aras.OAuth.Model;
using Aras.OAuth.Server.Infrastructure;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;

namespace Aras.OAuth.Server
{
    internal class AuthenticateService : IAuthenticateService
    {
        private readonly IInnovatorResponseValidator _innovatorResponseValidator;
        private readonly IProtocolInfoProvider _protocolInfoProvider;
        private readonly IImpersonateTokenGenerator _impersonateTokenGenerator;
        private readonly AppConfiguration _appConfiguration;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IStringLocalizer _stringLocalizer;

        public AuthenticateService(
            IInnovatorResponseValidator innovatorResponseValidator,
            IProtocolInfoProvider protocolInfoProvider,
            IImpersonateTokenGenerator impersonateTokenGenerator,
            AppConfiguration appConfiguration,
            IHttpContextAccessor httpContextAccessor,
            IHttpClientFactory httpClientFactory,
            IStringLocalizer<AuthenticateService> stringLocalizer)
        {
            _innovatorResponseValidator = innovatorResponseValidator;
            _protocolInfoProvider = protocolInfoProvider;
            _impersonateTokenGenerator = impersonateTokenGenerator;
            _appConfiguration = appConfiguration;
            _httpContextAccessor = httpContextAccessor;
            _httpClientFactory = httpClientFactory;
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Success is signalled only by returning normally: SendRequest throws on a transport or
        /// status failure, and ValidateAsync then inspects the body of a 2xx response.
        /// </summary>
        public async Task AuthenticateAsync(string userName, string passwordHash, string database)
        {
            var response = await SendRequest(userName, passwordHash, database);
            await _innovatorResponseValidator.ValidateAsync(response);
        }

        private async Task<string> SendRequest(string userName, string passwordHash, string database)
        {
            var requestUri = _appConfiguration.AuthenticateUrl;
            using (var request = new HttpRequestMessage(HttpMethod.Post, requestUri))
            {
                // Credentials travel as headers, URL-encoded so that characters not allowed in a
                // header value are escaped; for example "j doe" is sent as "j+doe".
                request.Headers.Add("AUTHUSER", WebUtility.UrlEncode(userName));
                request.Headers.Add("AUTHPASSWORD", WebUtility.UrlEncode(passwordHash));
                request.Headers.Add("DATABASE", WebUtility.UrlEncode(database));
                // Forwards the original caller's address downstream; this reads HttpContext, so it
                // needs an active request.
                request.Headers.Add("X_FORWARDED_FOR", _httpContextAccessor.HttpContext.Connection.RemoteIpAddress.ToString());
                request.Headers.Add("LOCALE", CultureInfo.CurrentUICulture.Name);

                var protocolInfo = _protocolInfoProvider.GetProtocolInfo();
                // A new token is generated on every call for the requested database. It is sent in
                // whichever header the current protocol info names.
                var clientCredentialsToken = await _impersonateTokenGenerator.GenerateTokenAsync(
                    "InnovatorServer:Authenticate",
                    database,
                    null);
                request.Headers.Add(protocolInfo.AuthorizationHeader, Model.BearerToken.Build(clientCredentialsToken));
                using (var client = _httpClientFactory.CreateClient("InnovatorServerAuthenticate"))
                {
                    // Cancellation follows the incoming request, so a client disconnect aborts the
                    // downstream call.
                    var cts = _httpContextAccessor.HttpContext.RequestAborted;
                    // IIS by default has 120 seconds limit (3 minutes in case of IIS Express) which equals
                    // to the default 120 Seconds default HttpClient limit. So for the IIS hosting to let
                    // our app handle timeouts properly we should raise the HttpClient timeout
                    client.Timeout = TimeSpan.FromMinutes(5);
                    HttpResponseMessage response;
                    try
                    {
                        response = await client.SendAsync(request, cts);
                    }
                    catch (Exception ex)
                    {
                        // Any send failure, including that cancellation or a timeout, is reported
                        // as status 500 with the exception text, and the original exception is
                        // kept as InnerException.
                        throw new HttpRequestException(GetLocalizedErrorMessage(request.RequestUri, 500, ex.Message), ex);
                    }

                    if (!response.IsSuccessStatusCode)
                    {
                        // Non-2xx answers keep their real status, e.g. 401 with its reason phrase.
                        throw new HttpRequestException(GetLocalizedErrorMessage(request.RequestUri, (int)response.StatusCode, response.ReasonPhrase));
                    }

                    var responseString = await response.Content.ReadAsStringAsync();
                    return responseString;
                }
            }
        }

        /// <summary>
        /// Fills the localized template's placeholders in order: {0} request URI, {1} status code,
        /// {2} reason. Invariant culture keeps the numbers free of UI-culture formatting.
        /// </summary>
        private string GetLocalizedErrorMessage(Uri requestUri, int statusCode, string reasonPhrase)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                _stringLocalizer["error.authenticate_request_failed"],
                requestUri,
                statusCode,
                reasonPhrase);
        }
    }
}
