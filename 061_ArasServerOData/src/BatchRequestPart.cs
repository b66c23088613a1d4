/*
 * Represents one part of a batch body, which is either a single HTTP request or a changeset
 * holding nested parts, and renders that part's response as multipart text. Parse picks the kind
 * by checking whether the part is itself multipart content. Nested parts are parsed recursively
 * into Changesets together with their boundary. A plain part is read as an HTTP request message
 * and wrapped in HttpRequestData. Each part starts with an empty BatchResponseData that other code
 * fills before GetResponseAsMultipartContent runs, and a Content-ID header is kept so changeset
 * responses can echo it.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Text;
using System.Threading.Tasks;

namespace Aras.Server.OData
{
    // https://docs.oasis-open.org/odata/odata/v4.01/odata-v4.01-part1-protocol.html#sec_BatchRequests
    internal class BatchRequestPart : IBatchRequestPart
    {
        /// <summary>
        /// Parse passes a null requestData for changesets and a null changesets for single
        /// requests; ContainsChangesets depends on that split.
        /// </summary>
        internal BatchRequestPart(IHttpRequestData requestData, string changesetBoundary, ICollection<IBatchRequestPart> changesets, string contentId)
        {
            this.RequestData = requestData;
            this.ChangesetBoundary = changesetBoundary;
            this.Changesets = changesets;
            this.ResponseData = new BatchResponseData();
            this.ContentId = contentId;
        }

        /// <summary>
        /// True whenever Parse found multipart content, even an empty one, because the list is
        /// created before any nested part is read.
        /// </summary>
        public bool ContainsChangesets => this.Changesets != null;

        public string ChangesetBoundary { get; }

        public IHttpRequestData RequestData { get; }

        public IBatchResponseData ResponseData { get; }

        public ICollection<IBatchRequestPart> Changesets { get; }

        public string ContentId { get; }

        internal static async Task<IBatchRequestPart> Parse(HttpContent batchPartContent)
        {
            IHttpRequestData requestData = null;
            // Empty strings remain when the part is not a changeset or carries no Content-ID
            // header.
            string changesetBoundary = string.Empty;
            ICollection<IBatchRequestPart> changesets = null;
            string contentId = string.Empty;

            if (batchPartContent.IsMimeMultipartContent())
            {
                changesets = new List<IBatchRequestPart>();

                // The header text is re-parsed with System.Net.Mime to pick out its boundary
                // parameter.
                ContentType contentType = new ContentType(batchPartContent.Headers.ContentType.ToString());
                changesetBoundary = contentType.Boundary;

                var multiPartContents = await batchPartContent.ReadAsMultipartAsync().ConfigureAwait(false);
                foreach (var changesetContent in multiPartContents.Contents)
                {
                    // This recurses, so a nested part that is itself multipart becomes a changeset
                    // inside this changeset.
                    changesets.Add(await Parse(changesetContent).ConfigureAwait(false));
                }
            }
            else
            {
                // check content-type
                if (batchPartContent.Headers.ContentType.Parameters.FirstOrDefault(x => x.Name.Equals("msgtype", System.StringComparison.Ordinal)) == null)
                {
                    // WebApi uses "msgtype" parameter to parse part as HttpMethods.
                    // But it is not enough. It checks HttpContent with "application/http" content type parameter "msgtype".
                    // Then tries to parse part to HttpRequestMessage or HttpResponseMessage.
                    // Following code is added just to reduce unnecessary calls to other third party extensions.
                    var msgtypeParam = new NameValueHeaderValue("msgtype", "request");
                    batchPartContent.Headers.ContentType.Parameters.Add(msgtypeParam);
                }

                // Reads the request line, headers and any body of the part into an
                // HttpRequestMessage.
                var batchRequestMessage = await batchPartContent.ReadAsHttpRequestMessageAsync().ConfigureAwait(false);
                requestData = new HttpRequestData(batchRequestMessage);
            }

            if (batchPartContent.Headers.Contains("content-id"))
            {
                // When several Content-ID values are present, only the first is kept.
                contentId = batchPartContent.Headers.GetValues("content-id").ElementAt(0);
            }

            return new BatchRequestPart(requestData, changesetBoundary, changesets, contentId);
        }

        public string GetResponseAsMultipartContent()
        {
            StringBuilder batchPartContent = new StringBuilder();

            // A changeset is written as one plain response when a status has been set on the
            // changeset itself, and that response replaces its nested results; a zero status means
            // unset, so the nested parts are written instead. The status text is the
            // HttpStatusCode enum name, for example 404 gives "NotFound", or the number itself
            // when no member matches.
            if (!this.ContainsChangesets || this.ResponseData.StatusCode != 0)
            {
                // https://docs.oasis-open.org/odata/odata/v4.01/odata-v4.01-part1-protocol.html#sec_BatchResponses
                batchPartContent.AppendFormat(CultureInfo.InvariantCulture, "Content-Type: application/http\r\n\r\nHTTP/1.1 {0} {1}\r\n", this.ResponseData.StatusCode, ((HttpStatusCode)this.ResponseData.StatusCode).ToString());

                // Each header is escaped before it is written as "Name:Value", with no space after
                // the colon.
                foreach (var headerName in this.ResponseData.Headers.AllKeys)
                {
                    // Return headers must be valid header strings
                    var escapedVal = HeaderEscaper.EscapeHeaderValue(headerName, this.ResponseData.Headers[headerName]);
                    batchPartContent.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1}\r\n", escapedVal.Name, escapedVal.Value);
                }

                // The blank line ends the headers, and a null ResponseContent formats as an empty
                // body.
                batchPartContent.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}\r\n", this.ResponseData.ResponseContent);
            }
            else
            {
                // https://docs.oasis-open.org/odata/odata/v4.01/odata-v4.01-part3-csdl.html#sec_ATOMRespGroupedinMultipartMIMEFormat
                batchPartContent.AppendFormat(CultureInfo.InvariantCulture, "Content-Type: multipart/mixed; boundary={0}\r\n\r\n", this.ChangesetBoundary);

                // Nested responses are delimited by the changeset's own boundary, not the outer
                // batch boundary.
                foreach (var changeset in this.Changesets)
                {
                    batchPartContent.AppendFormat(CultureInfo.InvariantCulture, "--{0}\r\n", this.ChangesetBoundary);
                    // The Content-ID read from the matching request part is echoed so the client
                    // can pair each result with its request.
                    batchPartContent.AppendFormat(CultureInfo.InvariantCulture, "Content-Type: application/http\r\nContent-ID: {0}\r\n\r\nHTTP/1.1 {1} {2}\r\n", changeset.ContentId, changeset.ResponseData.StatusCode, ((HttpStatusCode)changeset.ResponseData.StatusCode).ToString());

                    foreach (var headerName in changeset.ResponseData.Headers.AllKeys)
                    {
                        // Return headers must be valid header strings
                        var escapedVal = HeaderEscaper.EscapeHeaderValue(headerName, changeset.ResponseData.Headers[headerName]);
                        batchPartContent.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1}\r\n", escapedVal.Name, escapedVal.Value);
                    }

                    batchPartContent.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}\r\n", changeset.ResponseData.ResponseContent);
                }

                // With no nested parts, only the multipart header and this closing delimiter are
                // written.
                batchPartContent.AppendFormat(CultureInfo.InvariantCulture, "--{0}--\r\n", this.ChangesetBoundary);
            }

            return batchPartContent.ToString();
        }
    }
}
