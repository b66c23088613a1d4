/*
 * Parses the Content-Range header into the server's Range type; false means the header is missing
 * or malformed, or Range.FromContentRangeHeader returned null, and in that case range is null.
 */
using System.Net.Http.Headers;
using Aras.Vault.Server.HttpMethodController;
using Range = Aras.Vault.Server.HttpMethodController.Range;
using Microsoft.AspNetCore.Http;

namespace Aras.Vault.Server.ModelBinding
{
    internal static class RangeBinder
    {
        public static bool Bind(HttpRequest request, out Range range)
        {
            range = null;
            // Parse header:
            // Content-Range: bytes 0-9/100
            var contentRange = (string)request.Headers["Content-Range"];
            if (!ContentRangeHeaderValue.TryParse(contentRange, out var result))
            {
                return false;
            }

            range = Range.FromContentRangeHeader(result);
            return range != null;
        }
    }
}
