/*
 * Holds the incoming HTTP request's headers, method, service root, OData path, URLs, query string
 * and body as a record; only Body can change after initialization.
 */
namespace Aras.Server.ConfigurableWebServices.Models.ProcessingContexts
{
    internal record CwsRequestData
    {
        public System.Collections.Specialized.NameValueCollection Headers { get; init; }

        public string HttpMethod { get; init; }

        public string ServiceRoot { get; init; }

        public string ODataPath { get; init; }

        public string DisplayUrl { get; init; }

        public string QueryString { get; init; }

        public string EncodedUrl { get; init; }

        public string Body { get; set; }
    }
}
