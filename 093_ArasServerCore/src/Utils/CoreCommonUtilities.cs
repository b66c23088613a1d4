/*
 * Expands a URL pattern whose $[...] placeholders name the server-side or client-side prefix,
 * host, port, path and folder. The values come from CGI-style server variables in a
 * NameValueCollection: SERVER_PORT, SERVER_PORT_SECURE, SERVER_NAME and SCRIPT_NAME for the
 * server, and HTTP_HOST, HTTPS and URL for the client. An optional callback may then override each
 * value individually. Finally the values are substituted into the pattern, ignoring letter case.
 */
using System;
using System.Collections.Specialized;

namespace Aras.Server.Core
{
    /// <summary>
    /// Class which contains functions used in various places in application - for example  MultiTenancy, ExternalServerService and so on
    /// </summary>
    internal static class CoreCommonUtilities
    {
        /// <summary>
        /// Converts url pattern into url according to specified properties
        /// </summary>
        /// <param name="urlPattern">Url patter to convert</param>
        /// <param name="patternValueCollection">Collection of named values to be possibly used in pattern</param>
        /// <param name="patternValueProvider">Callback function to provide some pattern values with Server Information dependency dynamically at utilization-time</param>
        internal static string TransformUrlPatternToUrl(string urlPattern,
            NameValueCollection patternValueCollection,
            Func<string, string> patternValueProvider)
        {
            // Both urlPattern and patternValueCollection are required even when the pattern
            // contains no placeholders.
            if (urlPattern == null)
            {
                throw new ArgumentNullException(nameof(urlPattern));
            }

            if (patternValueCollection == null)
            {
                throw new ArgumentNullException(nameof(patternValueCollection));
            }

            // Returning early also means the collection is never read, so a pattern without '$'
            // works even when SCRIPT_NAME, HTTP_HOST or URL is missing. Past this point those
            // three are dereferenced and must be present.
            if (urlPattern.IndexOf("$", StringComparison.Ordinal) < 0)
            {
                // no parameterization, just the simple url
                return urlPattern;
            }

            // All server and client parts are computed up front, even if the pattern uses only
            // some placeholders, so every required variable is read each time.
            var (httpPrefixServer, httpHostServer, httpPortServer) = CalculatePrefixAndPortForServer(patternValueCollection);
            var (httpPathServer, httpFolderServer) = CalculatePathAndFolderForServer(patternValueCollection);

            var (httpPrefixClient, httpHostClient, httpPortClient) = CalculatePrefixHostPortForClient(patternValueCollection);
            var (httpPathClient, httpFolderClient) = CalculatePathAndFolderForClient(patternValueCollection);

            if (patternValueProvider != null)
            {
                // The callback overrides a computed value whenever it returns non-null, including
                // an empty string. Returning null keeps the value derived from the collection.
                httpPrefixServer = patternValueProvider("HTTP_PREFIX_SERVER") ?? httpPrefixServer;
                httpHostServer = patternValueProvider("HTTP_HOST_SERVER") ?? httpHostServer;
                httpPortServer = patternValueProvider("HTTP_PORT_SERVER") ?? httpPortServer;
                httpPathServer = patternValueProvider("HTTP_PATH_SERVER") ?? httpPathServer;
                httpFolderServer = patternValueProvider("HTTP_FOLDER_SERVER") ?? httpFolderServer;
                httpPrefixClient = patternValueProvider("HTTP_PREFIX_CLIENT") ?? httpPrefixClient;
                httpHostClient = patternValueProvider("HTTP_HOST_CLIENT") ?? httpHostClient;
                httpPortClient = patternValueProvider("HTTP_PORT_CLIENT") ?? httpPortClient;
                httpPathClient = patternValueProvider("HTTP_PATH_CLIENT") ?? httpPathClient;
                httpFolderClient = patternValueProvider("HTTP_FOLDER_CLIENT") ?? httpFolderClient;
            }

            // Placeholders match in any letter case and every occurrence is replaced. Unrecognised
            // $[...] markers are left in the result.
            var url = urlPattern
                .Replace("$[http_prefix_server]", httpPrefixServer, StringComparison.OrdinalIgnoreCase)
                .Replace("$[http_host_server]", httpHostServer, StringComparison.OrdinalIgnoreCase)
                .Replace("$[http_port_server]", httpPortServer, StringComparison.OrdinalIgnoreCase)
                .Replace("$[http_path_server]", httpPathServer, StringComparison.OrdinalIgnoreCase)
                .Replace("$[http_folder_server]", httpFolderServer, StringComparison.OrdinalIgnoreCase)

                .Replace("$[http_prefix_client]", httpPrefixClient, StringComparison.OrdinalIgnoreCase)
                .Replace("$[http_host_client]", httpHostClient, StringComparison.OrdinalIgnoreCase)
                .Replace("$[http_port_client]", httpPortClient, StringComparison.OrdinalIgnoreCase)
                .Replace("$[http_path_client]", httpPathClient, StringComparison.OrdinalIgnoreCase)
                .Replace("$[http_folder_client]", httpFolderClient, StringComparison.OrdinalIgnoreCase);

            return url;
        }

        private static (string prefix, string host, string port) CalculatePrefixAndPortForServer(NameValueCollection patternValueCollection)
        {
            string httpPrefixServer, httpPortServer;

            var serverPort = patternValueCollection["SERVER_PORT"];
            var serverPortSecure = patternValueCollection["SERVER_PORT_SECURE"];
            // Only the exact value "0" selects http. Any other value, including a missing
            // SERVER_PORT_SECURE, selects https.
            if (string.Equals(serverPortSecure, "0", StringComparison.OrdinalIgnoreCase))
            {
                httpPrefixServer = "http://";
                // The scheme's default port is dropped: http on 80 gives an empty string, while
                // 8080 gives ":8080". A missing SERVER_PORT yields just ":".
                httpPortServer = string.Equals(serverPort, "80", StringComparison.OrdinalIgnoreCase)
                    ? string.Empty
                    : ":" + serverPort;
            }
            else
            {
                httpPrefixServer = "https://";
                httpPortServer = string.Equals(serverPort, "443", StringComparison.Ordinal)
                    ? string.Empty
                    : ":" + serverPort;
            }

            // SERVER_NAME is used unchanged and, unlike the client host, is never split on a
            // colon.
            var httpHostServer = patternValueCollection["SERVER_NAME"];

            return (httpPrefixServer, httpHostServer, httpPortServer);
        }


        private static (string path, string folder) CalculatePathAndFolderForServer(NameValueCollection patternValueCollection)
        {
            string httpPathServer, httpFolderServer;
            string scriptName = patternValueCollection["SCRIPT_NAME"];
            // Takes the script's directory and splits off its last segment. "/a/b/vault/x.aspx"
            // gives path "/a/b" and folder "/vault". "/vault/x.aspx" gives path "" and folder
            // "/vault". "/x.aspx" gives both empty, because a slash at index 0 does not count.
            int indexOfSlashBeforeScript = scriptName.LastIndexOf("/", StringComparison.Ordinal);
            if (indexOfSlashBeforeScript > 0)
            {
                string scriptDirectoryName = scriptName.Substring(0, indexOfSlashBeforeScript);
                indexOfSlashBeforeScript = scriptDirectoryName.LastIndexOf("/", StringComparison.Ordinal);
                if (indexOfSlashBeforeScript > 0)
                {
                    httpPathServer = scriptDirectoryName.Substring(0, indexOfSlashBeforeScript);
                    httpFolderServer = scriptDirectoryName.Substring(indexOfSlashBeforeScript);
                }
                else
                {
                    httpPathServer = string.Empty;
                    httpFolderServer = scriptDirectoryName;
                }
            }
            else
            {
                httpPathServer = string.Empty;
                httpFolderServer = string.Empty;
            }

            return (httpPathServer, httpFolderServer);
        }

        private static (string prefix, string host, string port) CalculatePrefixHostPortForClient(NameValueCollection patternValueCollection)
        {
            string httpPrefixClient, httpHostClient, httpPortClient;

            string httpHost = patternValueCollection["HTTP_HOST"];
            var https = patternValueCollection["HTTPS"];
            // An HTTP_HOST of "host:8080" splits into host "host" and port "8080". Without a
            // colon, the whole value is the host.
            var portSeparatorIndex = httpHost.IndexOf(":", StringComparison.Ordinal);
            if (portSeparatorIndex < 0)
            {
                httpHostClient = httpHost;
                httpPortClient = string.Empty;
            }
            else
            {
                httpHostClient = httpHost.Substring(0, portSeparatorIndex);
                httpPortClient = httpHost.Substring(portSeparatorIndex + 1);
            }

            // Only HTTPS equal to "off", in any letter case, means http, so a missing HTTPS value
            // is treated as https. An absent or default port is dropped, and any other port gets
            // its colon added back.
            if (string.Equals(https, "off", StringComparison.OrdinalIgnoreCase))
            {
                httpPrefixClient = "http://";
                if (string.IsNullOrEmpty(httpPortClient) || string.Equals(httpPortClient, "80", StringComparison.OrdinalIgnoreCase))
                {
                    httpPortClient = string.Empty;
                }
                else
                {
                    httpPortClient = ":" + httpPortClient;
                }
            }
            else
            {
                httpPrefixClient = "https://";
                if (string.IsNullOrEmpty(httpPortClient) || string.Equals(httpPortClient, "443", StringComparison.OrdinalIgnoreCase))
                {
                    httpPortClient = string.Empty;
                }
                else
                {
                    httpPortClient = ":" + httpPortClient;
                }
            }

            return (httpPrefixClient, httpHostClient, httpPortClient);
        }

        private static (string path, string folder) CalculatePathAndFolderForClient(NameValueCollection patternValueCollection)
        {
            string httpPathClient, httpFolderClient;
            string url = patternValueCollection["URL"];
            // Works like the server split, except for a single-segment directory. "/vault/x.aspx"
            // gives path "/" and folder "vault" without its slash, while "/a/vault/x.aspx" gives
            // "/a" and "/vault".
            int indexOfSlashBeforeScript = url.LastIndexOf("/", StringComparison.Ordinal);
            if (indexOfSlashBeforeScript > 0)
            {
                string scriptDirectoryName = url.Substring(0, indexOfSlashBeforeScript);
                indexOfSlashBeforeScript = scriptDirectoryName.LastIndexOf("/", StringComparison.Ordinal);
                if (indexOfSlashBeforeScript > 0)
                {
                    httpPathClient = scriptDirectoryName.Substring(0, indexOfSlashBeforeScript);
                    httpFolderClient = scriptDirectoryName.Substring(indexOfSlashBeforeScript);
                }
                else
                {
                    httpPathClient = "/";
                    httpFolderClient = scriptDirectoryName.Substring(1);
                }
            }
            else
            {
                httpPathClient = string.Empty;
                httpFolderClient = string.Empty;
            }

            return (httpPathClient, httpFolderClient);
        }

        /// <summary>
        /// Replaces every occurrence of pattern found under the given comparison and leaves the
        /// rest of the string as it is.
        /// </summary>
        private static string Replace(this string value, string pattern, string replacement, StringComparison stringComparison)
        {
            var result = value;
            var index = value.IndexOf(pattern, stringComparison);
            while (index >= 0)
            {
                // Remove followed by Insert at the same index swaps the match for the replacement.
                // The matched text may differ from pattern only in letter case.
                result = result.Remove(index, pattern.Length).Insert(index, replacement);
                // The search resumes after the inserted text, so a replacement that itself
                // contains the pattern is not expanded again. For example, "$[x]$[x]" with "ab" is
                // searched from index 2, then from index 4.
                index = result.IndexOf(pattern, index + replacement.Length, stringComparison);
            }

            return result;
        }
    }
}
