/*
 * Binds an application/xml or text/xml request body to an XmlDocument action parameter. It reads
 * the whole body as UTF-8 text and parses it into a document created by
 * BaseXml.CreateNewXMLDocument.
 */
using System;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Formatters;
using Aras.Server.Core;
using Aras.Server.Utils;

namespace Aras.Server.Formatters
{
    class XmlDocumentInputFormatter : InputFormatter
    {
        public XmlDocumentInputFormatter()
        {
            SupportedMediaTypes.Add("application/xml");
            SupportedMediaTypes.Add("text/xml");
        }

        protected override bool CanReadType(Type type)
        {
            if (type == typeof(XmlDocument))
                return true;

            return base.CanReadType(type);
        }


        public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context)
        {
            // Buffering makes the body stream seekable, so it can be read again after this
            // formatter has consumed it.
            context.HttpContext.Request.EnableBuffering();
            var result = BaseXml.CreateNewXMLDocument();
            
            string encodedString = await context.HttpContext.Request.ReadBodyAsUtf8String();
            // LoadXml throws XmlException for malformed or empty text. It is not caught here, so
            // the exception propagates out of the formatter.
            result.LoadXml(encodedString);
            
            return await InputFormatterResult.SuccessAsync(result);
        }
    }
}
