/*
 * An HttpClient handler that reads a CookieContainer from the request options. It adds that
 * container's cookies to the request and stores the response's Set-Cookie values back into it.
 * Requests without a container pass through untouched.
 */
using System.Net;

namespace Aras.Vault.Server.Utils
{
    /// <summary>
    /// Sends and keeps the cookies of the container that SetCookieContainer put on the request.
    /// </summary>
    internal class CookieContainerHandler : DelegatingHandler
    {
        private static readonly HttpRequestOptionsKey<CookieContainer> Key = new("cookie-container");

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // No container, or a null one, means no cookie handling at all.
            if (!request.Options.TryGetValue(Key, out var container) || container == null)
            {
                return await base.SendAsync(request, cancellationToken);
            }

            // Only cookies that match the request URI are sent; an empty header is skipped.
            var cookieHeader = container.GetCookieHeader(request.RequestUri);
            if (!string.IsNullOrEmpty(cookieHeader))
            {
                request.Headers.Add("Cookie", cookieHeader);
            }

            var response = await base.SendAsync(request, cancellationToken);
            if (response.Headers.TryGetValues("Set-Cookie", out var cookies))
            {
                foreach (var cookie in cookies)
                {
                    // Each Set-Cookie header is stored separately against the request URI, so the
                    // next request through this handler sends it.
                    container.SetCookies(request.RequestUri, cookie);
                }
            }

            return response;
        }
    }
}
