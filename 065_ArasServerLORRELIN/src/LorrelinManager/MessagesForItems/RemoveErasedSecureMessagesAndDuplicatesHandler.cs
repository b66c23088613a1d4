/*
 * Copies SecureMessage nodes into a new SOAP Result document, dropping repeated ids and, when
 * asked, erased messages. Grouping by the id property keeps the first node of each id in input
 * order. With RemoveErased set, messages that carry disabled_by_id are left out. The exception is
 * a disabled message that starts its own thread: it is held back and emitted just before the next
 * kept message of that thread.
 */
using Aras.Server.Core;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems
{
    internal sealed class RemoveErasedSecureMessagesAndDuplicatesHandler : IActionHandler<RemoveErasedSecureMessagesAndDuplicates, XmlDocument>
    {
        public XmlDocument Invoke(RemoveErasedSecureMessagesAndDuplicates action)
        {
            IEnumerable<XmlNode> secureMessages = action.SecureMessages;
            bool removeErased = action.RemoveErased;
            XmlDocument result = BaseXml.CreateNewXMLDocument();
            Soap.MakeBordersImplementation(result);
            XmlNode resultNode = result.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result");
            // Duplicates keep their first occurrence, so an input with ids X, Y, X yields X, Y in
            // that order.
            IEnumerable<XmlNode> secureMessagesWithoutDuplicates =
                from secureMessage in secureMessages
                group secureMessage by XmlItem.GetItemProperty(secureMessage, "id") into @group
                select @group.First();
            var erasedThreads = new Dictionary<string, XmlElement>();
            foreach (XmlElement secureMessage2 in secureMessagesWithoutDuplicates)
            {
                if (removeErased)
                {
                    // The flag is true when disabled_by_id has a value. Such messages are never
                    // copied at this point; the loop moves on after the check below.
                    bool isHeadMessage = !XmlItem.IsItemPropertyNull(secureMessage2, "disabled_by_id");
                    string threadId = XmlItem.GetItemProperty(secureMessage2, "thread_id");
                    if (isHeadMessage)
                    {
                        string messageId = secureMessage2.GetAttribute("id");
                        if (string.Equals(messageId, threadId))
                        {
                            // Only a disabled message whose id equals its own thread_id is held,
                            // keyed by that thread id.
                            erasedThreads.Add(messageId, secureMessage2);
                        }

                        continue;
                    }

                    // For example, a disabled head T followed by a kept reply R in thread T
                    // outputs T, R. If no kept message of T follows the head, T is never output;
                    // the same happens when the reply comes before the head.
                    if (erasedThreads.ContainsKey(threadId))
                    {
                        BaseXml.ImportNode(erasedThreads[threadId], result, resultNode);
                        erasedThreads.Remove(threadId);
                    }
                }

                BaseXml.ImportNode(secureMessage2, result, resultNode);
            }

            return result;
        }
    }
}
