/*
 * Writes an IODataResponse by copying its headers, status code, content type and text body onto
 * the HTTP response. OutputFormatter.WriteAsync calls WriteResponseHeaders before
 * WriteResponseBodyAsync. So the response object's headers, minus Content-Type, are added first.
 * The body step then sets the status and content type and writes the content unless the status is
 * 204.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Net.Http.Headers;
using Aras.Server.OData;

namespace Aras.Server.Formatters
{
    class ODataResponseOutputFormatter : OutputFormatter
    {
        public ODataResponseOutputFormatter()
        {
            SupportedMediaTypes.Add("application/json");
            SupportedMediaTypes.Add("application/xml");
            SupportedMediaTypes.Add("text/xml");
            SupportedMediaTypes.Add("text/plain");
            SupportedMediaTypes.Add("multipart/mixed");
        }

        protected override bool CanWriteType(System.Type type)
        {
            // This is an exact type comparison, so the object type must be the interface itself;
            // an implementing class does not pass this check.
            return type == typeof(IODataResponse);
        }

        public override async Task WriteResponseBodyAsync(OutputFormatterWriteContext context)
        {
            var contextObject = (IODataResponse)context.Object;
            var response = context.HttpContext.Response;
            response.StatusCode = contextObject.StatusCode;
            // Example: ContentType "application/json" with Charset "utf-8" gives
            // "application/json;charset=utf-8"; a null or empty Charset leaves the content type as
            // it is.
            var fullContentType = string.IsNullOrEmpty(contextObject.Charset)
                ? contextObject.ContentType
                : contextObject.ContentType + ";charset=" + contextObject.Charset;
            response.ContentType = HeaderEscaper.HeaderEncode(fullContentType);
            if (!NoContentResponse(response.StatusCode))
            {
                await context.HttpContext.Response.WriteAsync(contextObject.ResponseContent);
            }
        }

        public override void WriteResponseHeaders(OutputFormatterWriteContext context)
        {
            var contextObject = (IODataResponse)context.Object;
            var headers = contextObject.GetResponseHeaders();

            for (var index = 0; index < headers.Count; index++)
            {
                // Content-Type is skipped here because the body step sets it from ContentType and
                // Charset.
                if (!headers.GetKey(index).Equals(HeaderNames.ContentType, StringComparison.OrdinalIgnoreCase))
                {
                    var escapedHeader = HeaderEscaper.EscapeHeaderValue(headers.GetKey(index), headers.Get(index));
                    context.HttpContext.Response.Headers.Add(escapedHeader.Name, escapedHeader.Value);
                }
            }
        }

        /// <summary>
        /// Only 204 suppresses the body; every other status, such as 304, still has ResponseContent
        /// written.
        /// </summary>
        private static bool NoContentResponse(int statusCode)
        {
            return statusCode == 204;
        }
    }
}
