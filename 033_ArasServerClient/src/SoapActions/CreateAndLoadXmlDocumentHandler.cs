/*
 * Parses the action's InDom string into a new XmlDocument and returns it. LoadXml throws
 * XmlException on malformed input, so a bad string reaches the caller instead of producing an
 * empty document.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Client.SoapActions;

#pragma warning disable CA1812 // Suppress "Type 'CreateAndLoadXmlDocument' is an internal class that is apparently never instantiated."
internal sealed class CreateAndLoadXmlDocumentHandler : IActionHandler<Abstractions.Internal.CreateAndLoadXmlDocument, XmlDocument>
{
    public XmlDocument Invoke(Abstractions.Internal.CreateAndLoadXmlDocument action)
    {
        var doc = new XmlDocument();
        doc.LoadXml(action.InDom);
        return doc;
    }
}
#pragma warning restore CA1812
