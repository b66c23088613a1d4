/*
 * Handles three mediator actions: disabling a secure message, and building and attaching Item
 * elements. The disable handler reads the message's disabled_by_id and id properties and refuses a
 * message that is already disabled. Otherwise it sends an update through the item service that
 * records the acting user and the current time. CreateAndAppendNodeHandler does not build the
 * element itself. It dispatches a CreateNewNode action through the action processor, which
 * CreateNewNodeHandler answers, and then appends the returned element to the destination node.
 */
using System;
using System.Globalization;
using Aras.I18NUtils;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lorrelin.LorrelinManager.SecureMessage
{
    internal sealed class ExecuteDisableSecureMessageHandler : IActionHandler<ExecuteDisableSecureMessage, System.Xml.XmlDocument>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly ISessionI18nProvider _sessionI18NProvider;
        private readonly IUpdateItem _updateItem;

        public ExecuteDisableSecureMessageHandler(IErrorLookup errorLookup, ISessionI18nProvider sessionI18NProvider, IUpdateItem updateItem)
        {
            _errorLookup = errorLookup;
            _sessionI18NProvider = sessionI18NProvider;
            _updateItem = updateItem;
        }

        /// <summary>
        /// Returns the result document that the update call fills. The message item passed in is
        /// only read, not changed in place.
        /// </summary>
        public System.Xml.XmlDocument Invoke(ExecuteDisableSecureMessage action)
        {
            var userItem = action.UserItem;
            var messageItem = action.MessageItem;
            var disabledById = XmlItem.GetItemProperty(messageItem, "disabled_by_id");
            var messageId    = XmlItem.GetItemProperty(messageItem, "id");

            // A non-empty disabled_by_id means the message was already disabled. In that case the
            // localized error text is formatted with that id and thrown, and nothing is updated.
            if (!string.IsNullOrEmpty(disabledById))
            {
                throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture, _errorLookup.Lookup("LORRELIN_SMAlreadyErased"), disabledById));
            }

            // The timestamp is the current UTC time converted to the session's time zone, so
            // disabled_on holds the caller's local time rather than UTC.
            string date = DateTimeConverter.ToLocalString(_sessionI18NProvider.GetSessionI18nContext().GetTimeZone(), DateTime.UtcNow);
            string userId = userItem.GetAttribute("id");
            string localizedDate = date.ToString(CultureInfo.InvariantCulture);
            var result = BaseXml.CreateNewXMLDocument();
            var innDom = BaseXml.CreateNewXMLDocument();

            // The update is an Item of type SecureMessage addressed by the message id, and it sets
            // only disabled_by_id and disabled_on.
            innDom.LoadXml(string.Format(CultureInfo.InvariantCulture, "<Item type='{0}' id='{1}' action='update'><disabled_by_id>{2}</disabled_by_id><disabled_on>{3}</disabled_on></Item>", "SecureMessage", messageId, userId, localizedDate));
            _updateItem.UpdateItem(innDom, result);
            return result;
        }
    }

    internal sealed class CreateAndAppendNodeHandler : IActionHandler<CreateAndAppendNode>
    {
        private readonly IActionProcessor _actionProcessor;

        public CreateAndAppendNodeHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public void Invoke(CreateAndAppendNode action)
        {
            var inDom = action.InDom;
            var attributes = action.Attributes;
            var isRequired = action.IsRequired;
            var destNode = action.DestNode;

            // When IsRequired is false the action does nothing and destNode is left unchanged.
            if (isRequired)
            {
                var newItemNode = _actionProcessor.Process(new CreateNewNode(inDom, "Item", attributes));
                destNode.AppendChild(newItemNode);
            }
        }
    }

    internal sealed class CreateNewNodeHandler : IActionHandler<CreateNewNode, System.Xml.XmlElement>
    {
        public System.Xml.XmlElement Invoke(CreateNewNode action)
        {
            var inDom = action.InDom;
            var name = action.Name;
            var attributes = action.Attributes;

            // The element is created by inDom so it can be appended into that same document.
            // SetAttribute overwrites, so a repeated key keeps its last value.
            var newNode = inDom.CreateElement(name);
            foreach (var element in attributes)
            {
                newNode.SetAttribute(element.Key, element.Value);
            }
            return newNode;
        }
    }
}
