/*
 * A single static helper that derives the endpoint URI from a server URI by inspecting its
 * AbsoluteUri.
 */
using System;

namespace Aras.ConversionFramework.Processing
{
    public static class Utils
    {
        /// <summary>
        /// Converts the URI of a server to the URI of its InnovatorServer.aspx endpoint.
        /// </summary>
        public static Uri BuildRequestUrl(Uri originalUrl)
        {
            if (originalUrl == null)
                throw new ArgumentNullException("originalUrl");

            // The URI already points at the endpoint, in any letter case, so it is returned
            // unchanged.
            if (originalUrl.AbsoluteUri.EndsWith("innovatorserver.aspx", StringComparison.OrdinalIgnoreCase))
                return originalUrl;

            string buildUrl = string.Empty;

            if (originalUrl.AbsoluteUri.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
            {
                //get everything up until the last '/'
                int index = originalUrl.AbsoluteUri.LastIndexOf('/');
                buildUrl = originalUrl.AbsoluteUri.Substring(0, index + 1) + "InnovatorServer.aspx";
            }
            else
            {
                // Otherwise the page name is appended, with a slash added only when missing, so
                // Server and Server/ both give Server/InnovatorServer.aspx.
                if (!originalUrl.AbsoluteUri.EndsWith("/"))
                {
                    buildUrl = originalUrl.AbsoluteUri + "/";
                }
                else
                {
                    buildUrl = originalUrl.AbsoluteUri;
                }

                buildUrl += "InnovatorServer.aspx";
            }

            return new Uri(buildUrl);
        }
    }
}
