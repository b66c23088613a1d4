/*
 * Serialises an XmlDocument straight into the HTTP response body as UTF-8 without a byte-order
 * mark and without an XML declaration.
 */
using System.Text;
using System.Xml;
using Microsoft.AspNetCore.Http;

namespace Aras.Vault.Server
{
    internal static class HttpResponseExtensions
    {
        public static void WriteXml(this HttpResponse response, XmlDocument xmlDoc)
        {
            // For PluginStorage need to set NewLineChars
            var settings = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                NewLineHandling = NewLineHandling.None,
                NewLineChars = "\r\n",
                Encoding = new UTF8Encoding(false)
            };
            
            using XmlWriter myWriter = XmlWriter.Create(response.Body, settings);
            // The using declaration disposes the writer when the method returns, which flushes any
            // buffered output into the body.
            xmlDoc.Save(myWriter);
        }
    }
}
