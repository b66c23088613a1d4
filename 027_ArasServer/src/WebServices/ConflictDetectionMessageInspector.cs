/*
 * Rewrites incoming SOAP requests for the CheckForConflicts operation. A Message body can be read
 * only once, so the message is first buffered: one copy is read as XML and a fresh copy is put
 * back in its place. When the body element is CheckForConflicts, its configurationElement and
 * rules children are wrapped in a new conflictDetectionRules element, which matches the parameter
 * name of the service operation. A new message is then built with the original version, headers
 * and properties. Replies are passed through unchanged.
 */
using SoapCore.Extensibility;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;

namespace Aras.Server.WebServices
{
    internal class ConflictDetectionMessageInspector : IMessageInspector
    {
        public object AfterReceiveRequest(ref Message message)
        {
            var buffer = message.CreateBufferedCopy(int.MaxValue);
            var body = buffer.CreateMessage().GetBody<XmlElement>();
            message = buffer.CreateMessage();
            buffer.Close();
            // The comparison ignores case; any other operation keeps the fresh unmodified copy of
            // the message.
            if (body.LocalName.Equals("CheckForConflicts", System.StringComparison.OrdinalIgnoreCase))
            {
                var doc = new XmlDocument();
                doc.LoadXml(body.OuterXml);
                var nsMgr = new XmlNamespaceManager(new NameTable());
                nsMgr.AddNamespace("t", body.NamespaceURI);
                var rootNode = doc.CreateNode(XmlNodeType.Element, "conflictDetectionRules", body.NamespaceURI);
                var node = doc.SelectSingleNode(".//t:CheckForConflicts", nsMgr);
                var configurationNode = doc.SelectSingleNode(".//t:configurationElement", nsMgr);
                if (configurationNode != null)
                {
                    // Clones are appended because the originals are removed from their parent when
                    // RemoveAll runs below.
                    rootNode.AppendChild(configurationNode.Clone());
                }
                var rulesNode = doc.SelectSingleNode(".//t:rules", nsMgr);
                if (rulesNode != null)
                {
                    rootNode.AppendChild(rulesNode.Clone());
                }
                // RemoveAll drops every child node and attribute of CheckForConflicts, so only the
                // two copied elements survive, inside the new wrapper.
                node.RemoveAll();
                node.AppendChild(rootNode);
                var stream = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(node.OuterXml));
                var xmlReader = XmlReader.Create(stream);

                // The action is passed as null. The original headers and properties are copied
                // across so that the routing and addressing data of the request are kept.
                var modMsg = Message.CreateMessage(message.Version, null, xmlReader);
                modMsg.Headers.Clear();
                modMsg.Headers.CopyHeadersFrom(message.Headers);
                modMsg.Properties.CopyProperties(message.Properties);
                message = modMsg;
            }
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            return;
        }
    }
}
