/*
 * Compiles the XSL template text carried by the action into an XslCompiledTransform.
 */
using System.IO;
using System.Xml;
using System.Xml.Xsl;

using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator
{
    internal sealed class CreateXslCompiledTransformHandler : IActionHandler<CreateXslCompiledTransform, XslCompiledTransform>
    {
        public XslCompiledTransform Invoke(CreateXslCompiledTransform action)
        {
            var xslTemplate = action.XslTemplate;
            var result = new XslCompiledTransform();
            using var reader = new StringReader(xslTemplate);
            // DtdProcessing.Prohibit makes loading throw if the template contains a DTD.
            using var xmlReader = new XmlTextReader(reader) { DtdProcessing = DtdProcessing.Prohibit };
            result.Load(xmlReader);

            return result;
        }
    }
}
