/*
 * Writes an XmlDocument action result as UTF-8 XML text, always with status 200.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Formatters;
using Aras.Server.Core;

namespace Aras.Server.Formatters
{
    class XmlDocumentOutputFormatter : OutputFormatter
    {
        public XmlDocumentOutputFormatter()
        {
            SupportedMediaTypes.Add("application/xml");
            SupportedMediaTypes.Add("text/xml");
        }

        protected override bool CanWriteType(Type type)
        {
            return type == typeof(XmlDocument);
        }

        public override async Task WriteResponseBodyAsync(OutputFormatterWriteContext context)
        {
            var contextObject = (XmlDocument)context.Object;
            var response = context.HttpContext.Response;
            // Only a content type of exactly "text/xml" is kept. Anything else, including
            // "text/xml; charset=utf-8" or no value at all, is replaced by "application/xml".
            if(response.ContentType != "text/xml")
            {
                response.ContentType = "application/xml";
            }
            response.StatusCode = 200;
            await response.WriteAsync(contextObject.XmlDocumentToString(), Encoding.UTF8);
        }
    }
}
