using Microsoft.AspNetCore.Http;

namespace Aras.ConfigurableWebServices.Authentication
{
    /// <summary>
    /// Scans HTTP request headers to extract API key authentication information.
    /// </summary>
    internal interface IApiKeySourceHeadersScanner
    {
        /// <summary>
        /// Gets the API key source from the request headers.
        /// </summary>
        /// <param name="headers">The HTTP request headers to scan.</param>
        /// <returns>The API key string if found; otherwise, <c>null</c>.</returns>
        string GetApiKeySource(IHeaderDictionary headers);
    }
}
