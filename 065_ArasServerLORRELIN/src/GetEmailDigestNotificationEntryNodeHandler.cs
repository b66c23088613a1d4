/*
 * Fills a sixteen-slot AML template from a message node's properties and returns the root element
 * of a newly created document. The message comments are first passed through the
 * ConvertIntoMailMessage action. Keyed name, state, classification and creator name are
 * XML-escaped before substitution, while ids, revision, version and dates are inserted as read.
 * The target user is optional and only decides notification_user_id.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage;
using System.Globalization;
using System.Xml;

namespace Aras.Server.LORRELIN
{
    /// <summary>
    /// Builds an unsaved LORRELINEmailDigestEntry item node from a message node, which is used both for
    /// digest entries and for immediate e-mail.
    /// </summary>
    internal sealed class GetEmailDigestNotificationEntryNodeHandler : IActionHandler<GetEmailDigestNotificationEntryNode, XmlElement>
    {
        /// <summary>
        /// Placeholder numbers match the tagged arguments below; {9} sits inside a single-quoted
        /// attribute, which is one reason the creator's keyed name is escaped.
        /// </summary>
        private const string LorrelinEmailDigestEntryTemplate =
"""

<Item type='LORRELINEmailDigestEntry' action='add' doGetItem='0'>
	<message_comments>{0}</message_comments>
	<item_id>{1}</item_id>
	<item_config_id>{2}</item_config_id>
	<item_keyed_name>{3}</item_keyed_name>
	<item_type_id>{4}</item_type_id>
	<item_major_rev>{5}</item_major_rev>
	<item_state>{6}</item_state>
	<item_version>{7}</item_version>
	<message_classification>{8}</message_classification>
	<message_created_by_id keyed_name='{9}'>{10}</message_created_by_id>
	<message_created_on>{11}</message_created_on>
	<message_created_on_tick>{12}</message_created_on_tick>
	<message_id>{13}</message_id>
	<message_is_reply>{14}</message_is_reply>
	<notification_user_id>{15}</notification_user_id>
</Item>
""";
        private readonly IActionProcessor _actionProcessor;

        public GetEmailDigestNotificationEntryNodeHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public XmlElement Invoke(GetEmailDigestNotificationEntryNode action)
        {
            XmlElement messageNd = action.MessageNd;
            TargetUser targetUser = action.TargetUser;

            // The message node must have a created_by_id child: without one, SelectSingleNode
            // returns null and GetAttribute on the next line throws a NullReferenceException.
            var createByIdNd = (XmlElement)messageNd.SelectSingleNode("created_by_id");
            var createdByKeyedName = createByIdNd.GetAttribute("keyed_name");

            string comments = XmlItem.GetItemProperty(messageNd, "comments");
            // The text returned by the ConvertIntoMailMessage action, not the raw comments, is
            // what lands in message_comments.
            comments = _actionProcessor.Process(new ConvertIntoMailMessage(comments));

            // message_is_reply becomes 1 when reply_to_id is non-empty and 0 otherwise, and
            // notification_user_id is empty when no target user was given, as in the immediate
            // e-mail path.
            var doc = BaseXml.CreateNewXMLDocument(
                string.Format(
                    CultureInfo.InvariantCulture,
                    LorrelinEmailDigestEntryTemplate,
                    comments,                                                           // {0}
                    XmlItem.GetItemProperty(messageNd, "item_id"),                      // {1}
                    XmlItem.GetItemProperty(messageNd, "item_config_id"),               // {2}
                    BaseXml.EscapeXml(XmlItem.GetItemProperty(messageNd, "item_keyed_name")), // {3}
                    XmlItem.GetItemProperty(messageNd, "item_type_id"),                 // {4}
                    XmlItem.GetItemProperty(messageNd, "item_major_rev"),               // {5}
                    BaseXml.EscapeXml(XmlItem.GetItemProperty(messageNd, "item_state")),// {6}
                    XmlItem.GetItemProperty(messageNd, "item_version"),                 // {7}
                    BaseXml.EscapeXml(XmlItem.GetItemProperty(messageNd, "classification")), // {8}
                    BaseXml.EscapeXml(createdByKeyedName),                             // {9}
                    XmlItem.GetItemProperty(messageNd, "created_by_id"),                // {10}
                    XmlItem.GetItemProperty(messageNd, "created_on"),                   // {11}
                    XmlItem.GetItemProperty(messageNd, "created_on_tick"),              // {12}
                    XmlItem.GetItemProperty(messageNd, "id"),                           // {13}
                    string.IsNullOrEmpty(XmlItem.GetItemProperty(messageNd, "reply_to_id")) ? 0 : 1, // {14}
                    targetUser != null ? targetUser.NotificationUserId : string.Empty)); // {15}

            // The returned element belongs to the new document, not to the owner document of
            // messageNd.
            return doc.DocumentElement;
        }
    }
}
