/*
 * Gathers a sequence of XML nodes into a new document under a single Result root element; an empty
 * sequence yields just "<Result/>".
 */
using System.Xml;
using System.Collections;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.DataConverters
{
	[ActionHandler]
	internal sealed class ConvertToXmlDocumentHandler : IActionHandler<ConvertToXmlDocument, XmlDocument>
	{
		public XmlDocument Invoke(ConvertToXmlDocument action)
		{
			IEnumerable nodeList = action.NodeList;
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<Result/>");
			foreach (XmlNode node in nodeList)
			{
				// ImportNode with deep set to true copies each node and its whole subtree into
				// this document, because AppendChild rejects a node owned by another document.
				doc.DocumentElement.AppendChild(doc.ImportNode(node, true));
			}

			return doc;
		}
	}
}
