/*
 * Holds the finished batch response body and reports the headers to send with it. The default
 * constructor sets OData version 4.0, status 200 and an empty header collection, and the
 * three-argument constructor runs it first. Content-Type is rebuilt from Boundary on every read,
 * so a later change to Boundary changes the header too.
 */
using System.Collections.Specialized;

namespace Aras.Server.OData
{
    internal class BatchResponse : IODataResponse
    {
        internal BatchResponse()
        {
            this.ODataVersion = "4.0";
            this.StatusCode = 200;
            this.Headers = new NameValueCollection();
        }

        internal BatchResponse(string responseContent, int statusCode, string boundary)
            : this()
        {
            this.ResponseContent = responseContent;
            this.StatusCode = statusCode;
            this.Boundary = boundary;
        }

        /// <summary>
        /// Builds a new collection on each call: custom Headers are copied first, then the two
        /// fixed headers are added. Add appends, so a custom header with the same name gives a
        /// comma-joined value.
        /// </summary>
        public NameValueCollection GetResponseHeaders() =>
            new NameValueCollection
            {
                this.Headers,
                { "OData-Version", this.ODataVersion },
                { "Content-Type", this.ContentType },
            };

        public string Charset { get; set; }

        public string ContentType
        {
            get
            {
                // With boundary "b1" this escapes "multipart/mixed;boundary=b1"; only the escaped
                // value is used, not the name.
                var escapedContentTypeVal = HeaderEscaper.EscapeHeaderValue(null, "multipart/mixed;boundary=" + this.Boundary);

                return escapedContentTypeVal.Value;
            }
        }

        public NameValueCollection Headers { get; }

        public string ResponseContent { get; set; }

        public string Boundary { get; set; }

        public string ODataVersion { get; }

        public int StatusCode { get; set; }
    }
}
