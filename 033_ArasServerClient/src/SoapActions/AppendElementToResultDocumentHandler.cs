/*
 * Copies the child nodes of an operation's result into a new element named by the action, then
 * appends that element under the action's result items element. The result's inner XML is wrapped
 * in a synthetic outer element, so several sibling nodes or bare text still parse as one document.
 * It is re-parsed with DTD processing prohibited and no resolver before its nodes are imported
 * into the target document.
 */
using Autofac;
using Aras.Mediator;
using System.IO;
using System.Xml;
using Aras.Server.Client.Abstractions.Internal;

namespace Aras.Server.Client.SoapActions
{
    internal sealed class AppendElementToResultDocumentHandler : IActionHandler<AppendElementToResultDocument>
    {
        public void Invoke(AppendElementToResultDocument action)
        {
            // Create new element which we will use to append to resulting document.
            XmlElement resultElement = action.ResultDocument.CreateElement(action.ResultElementName);

#pragma warning disable S2755
            // Load document which was result of operation and filled with one xml element.
            XmlDocument localDocument = new XmlDocument { XmlResolver = null, PreserveWhitespace = resultElement.OwnerDocument.PreserveWhitespace };

            // Just for explicit disabling features: XInclude, Entity Expansion, Processing Instructions and etc.
            using (StringReader stringReader = new StringReader("<outer>" + action.OutDomXmlWithOneResult.InnerXml + "</outer>"))
            using (XmlTextReader textReader = new XmlTextReader(stringReader) { DtdProcessing = DtdProcessing.Prohibit })
            {
                localDocument.Load(textReader);
            }
#pragma warning restore S2755

            // Position element in the right place and import child nodes from result
            resultElement.RemoveAll();
            // Nodes parsed into localDocument cannot be appended to another document directly.
            // Each child is therefore deep-imported into the result document, keeping their order.
            foreach (XmlNode currNode in localDocument.DocumentElement.ChildNodes)
            {
                resultElement.AppendChild(resultElement.OwnerDocument.ImportNode(currNode, true));
            }
            action.ResultItemsElement.AppendChild(resultElement);
        }
    }
}
