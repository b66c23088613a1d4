/*
 * Mutable result of one batch part, filled by other code and read when the response text is built.
 */
using System.Collections.Specialized;

namespace Aras.Server.OData
{
    internal class BatchResponseData : IBatchResponseData
    {
        public int StatusCode { get; set; }

        public string ResponseContent { get; set; }

        public NameValueCollection Headers { get; set; }

        public bool ContainsError { get; set; }
    }
}
