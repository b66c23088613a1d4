/*
 * Writes any IMetadataResponse returned by an MVC action as XML text when the request negotiates
 * application/xml or text/xml.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Formatters;
using Aras.Server.Core;
using Aras.Server.Models;

namespace Aras.Server.Formatters
{
    class MetadataResponseXmlFormatter : OutputFormatter
    {
        public MetadataResponseXmlFormatter()
        {
            SupportedMediaTypes.Add("application/xml");
            SupportedMediaTypes.Add("text/xml");
        }

        protected override bool CanWriteType(Type type)
        {
            // IsAssignableFrom lets MetadataResponse and any other implementing or derived type
            // qualify, not only the interface type itself.
            return typeof(IMetadataResponse).IsAssignableFrom(type);
        }

        public override async Task WriteResponseBodyAsync(OutputFormatterWriteContext context)
        {
            var httpResponse = context.HttpContext.Response;
            // The content type and status 200 are fixed here, whichever of the two XML media types
            // was negotiated.
            httpResponse.ContentType = "text/xml";
            httpResponse.StatusCode = 200;

            await httpResponse.WriteAsync(((IMetadataResponse)context.Object).Response.XmlDocumentToString(),Encoding.UTF8);
        }
    }
}
