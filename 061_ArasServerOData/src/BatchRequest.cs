/*
 * Turns a raw multipart batch body into an ordered list of request parts, then builds the
 * multipart batch response text from those parts once their response data has been filled.
 * ParseAsync wraps the string as UTF-8 stream content under the caller's content type, splits it
 * into MIME parts and hands each one to BatchRequestPart.Parse. It keeps the boundary from the
 * content type so the response reuses it. Parse is a blocking wrapper around ParseAsync.
 * GetODataResponse reads each part's error flag and rendered text, so it must run after the parts
 * have their responses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Text;
using System.Threading.Tasks;

namespace Aras.Server.OData
{
    internal class BatchRequest : IBatchRequest
    {
        internal BatchRequest(ICollection<IBatchRequestPart> requestParts, string boundary)
        {
            this.RequestParts = requestParts;
            this.Boundary = boundary;
        }

        internal static async Task<BatchRequest> ParseAsync(string rawContent, string contentType)
        {
            ICollection<IBatchRequestPart> requestParts;
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(rawContent)))
            {
                var batchRequestContent = new StreamContent(stream);
                // The multipart reader finds the part separators from the boundary parameter of
                // this header, so it must be set before reading.
                batchRequestContent.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                MultipartMemoryStreamProvider multipartMemoryStream;
                try
                {
                    multipartMemoryStream = await batchRequestContent.ReadAsMultipartAsync().ConfigureAwait(false);
                }
                catch (IOException)
                {
                    // A malformed body surfaces from the reader as IOException; turning it into
                    // ArgumentException reports it as bad input rather than an I/O failure.
                    throw new ArgumentException("Invalid content of batch request");
                }
                finally
                {
                    batchRequestContent.Dispose();
                }

                var contents = multipartMemoryStream.Contents;
                requestParts = new List<IBatchRequestPart>();
                // Parts are parsed one at a time in body order, and GetODataResponse writes
                // responses in that same order.
                foreach (var content in contents)
                {
                    var requestPart = requestParts;
                    requestPart.Add(await BatchRequestPart.Parse(content).ConfigureAwait(false));
                }
            }

            // The boundary is read from the request content type so the response can use the same
            // delimiter string.
            var contentTypeObj = new ContentType(contentType);
            return new BatchRequest(requestParts, contentTypeObj.Boundary);
        }

        internal static BatchRequest Parse(string rawContent, string contentType)
        {
            // Runs the async parse on the thread pool and blocks on Result, so parse exceptions
            // reach the caller wrapped in AggregateException.
            var task = Task.Run(async () => await ParseAsync(rawContent, contentType).ConfigureAwait(false));
            return task.Result;
        }

        public IODataResponse GetODataResponse(bool continueOnError)
        {
            StringBuilder responseMessages = new StringBuilder();

            foreach (var requestPart in this.RequestParts)
            {
                // The part is appended before the error check, so a failing part is still written.
                // For parts A (ok), B (error), C with continueOnError false, the output holds A
                // and B, then the closing delimiter.
                responseMessages.AppendFormat(CultureInfo.InvariantCulture, "--{0}\r\n{1}", this.Boundary, requestPart.GetResponseAsMultipartContent());

                if (requestPart.ResponseData.ContainsError && !continueOnError)
                {
                    break;
                }
            }

            // The closing delimiter is written only when at least one part was written; with no
            // parts the body is empty.
            if (responseMessages.Length > 0)
            {
                responseMessages.AppendFormat(CultureInfo.InvariantCulture, "--{0}--", this.Boundary);
            }

            string batchResponse = responseMessages.ToString();

            // The batch as a whole always reports 200, and each part's own status travels inside
            // the body.
            return new BatchResponse(batchResponse, 200, this.Boundary);
        }

        public ICollection<IBatchRequestPart> RequestParts { get; }

        public string Boundary { get; }
    }
}
