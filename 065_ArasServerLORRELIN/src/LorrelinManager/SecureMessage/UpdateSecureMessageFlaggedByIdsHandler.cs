/*
 * Adds or removes the current user's flag on a secure message, checking the user's id against the
 * message's SecureMessageFlaggedBy relationships. The add or delete runs while the
 * SecureMessageReaderWriter identity is granted. In both cases the in-memory message item is
 * updated to match. The returned document holds that message item, not the add response.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Security;

namespace Aras.Server.Lorrelin.LorrelinManager.SecureMessage
{
    internal sealed class UpdateSecureMessageFlaggedByIdsHandler : IActionHandler<UpdateSecureMessageFlaggedByIds, XmlDocument>
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly ISecurityPermissions _secPermissions;
        private readonly IAddItem _addItem;
        private readonly IErrorLookup _errorLookup;
        private readonly IDelete _deleteItem;

        public UpdateSecureMessageFlaggedByIdsHandler(
            ICacheItemType cacheItemType,
            ISecurityPermissions secPermissions,
            IAddItem addItem,
            IErrorLookup errorLookup,
            IDelete deleteItem)
        {
            _cacheItemType = cacheItemType;
            _secPermissions = secPermissions;
            _addItem = addItem;
            _errorLookup = errorLookup;
            _deleteItem = deleteItem;
        }

        public XmlDocument Invoke(UpdateSecureMessageFlaggedByIds action)
        {
            var userItem = action.UserItem;
            var msgItem = action.MessageItem;
            var flag = action.Flag;

            var messageId = msgItem.GetItemProperty("id");
            var secureMsgFlaggeds = msgItem.SelectNodes("Relationships/Item[@type='SecureMessageFlaggedBy']");
            var userId = userItem.GetItemProperty("id");
            var messageType = _cacheItemType.GetItemType(CriteriaType.Name, msgItem.GetAttribute("type"));
            XmlDocument resultItem = BaseXml.CreateNewXMLDocument();
            var flaggedIds = new System.Collections.Generic.List<string>();

            // An empty list here means nobody has flagged the message yet, so flagging succeeds
            // and unflagging throws.
            if (secureMsgFlaggeds.Count > 0)
            {
                foreach (XmlNode sFlag in secureMsgFlaggeds)
                    flaggedIds.Add(sFlag.GetItemProperty("flagged_by_id"));
            }

            Identity sysInnovator = Identity.GetByName("SecureMessageReaderWriter");
            // The grant lasts only until the using block ends and the returned object is disposed,
            // which also covers the throw paths.
            using (IDisposable i = _secPermissions.GrantIdentity(sysInnovator))
            {
                var tempItem = BaseXml.CreateNewXMLDocument();

                if (flag)
                {
                    // Flagging twice throws LORRELIN_UserAlreadyVoted, and unflagging without a flag
                    // throws LORRELIN_UserDidntVote. There is no silent no-op.
                    if (!flaggedIds.Contains(userId))
                    {
                        flaggedIds.Add(userId);
                        // source_type receives the cached ItemType id of the message's type
                        // attribute, and source_id the message id. For example, user U3 flagging
                        // message M adds a relationship with source_id M and flagged_by_id U3.
                        tempItem.LoadXml(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            @"<Item type='{0}' action='add'><source_type>{1}</source_type><source_id>{2}</source_id><flagged_by_id>{3}</flagged_by_id></Item>",
                            "SecureMessageFlaggedBy",
                            messageType.Id,
                            messageId,
                            userId));

                        _addItem.AddItem(tempItem, resultItem);

                        var result = resultItem.GetNotNullResponseItem(_errorLookup);
                        // The newly added relationship item from the response is attached to the
                        // message item, so the returned message already shows the new flag.
                        result.AddRelationship(msgItem);
                    }
                    else
                        throw new InnovatorServerException(string.Format(
                            System.Globalization.CultureInfo.InvariantCulture,
                            _errorLookup.Lookup("LORRELIN_UserAlreadyVoted")));
                }
                else
                {
                    if (flaggedIds.Contains(userId))
                    {
                        flaggedIds.Remove(userId);
                        XmlNode removeFromSecureMessage = null;
                        // The first relationship whose flagged_by_id equals the user id, compared
                        // as an ordinal string, is the one removed.
                        foreach (XmlNode relationship in secureMsgFlaggeds)
                        {
                            if (relationship.GetItemProperty("flagged_by_id") == userId)
                            {
                                removeFromSecureMessage = relationship;
                                break;
                            }
                        }

                        // It is removed from the in-memory message before the server-side delete
                        // by the relationship's id attribute.
                        removeFromSecureMessage.RemoveRelationship(msgItem);

                        _deleteItem.DeleteItem("SecureMessageFlaggedBy",
                            new[] { removeFromSecureMessage.Attributes["id"].Value });
                    }
                    else
                        throw new InnovatorServerException(string.Format(
                            System.Globalization.CultureInfo.InvariantCulture,
                            _errorLookup.Lookup("LORRELIN_UserDidntVote")));
                }
            }

            // The add response is cleared here. The document is rebuilt around the body that
            // MakeBordersImplementation returns, and the updated message item is imported into it.
            resultItem.RemoveAll();

            var newBody = resultItem.MakeBordersImplementation();
            BaseXml.ImportNode(msgItem, resultItem, newBody);
            
            return resultItem;
        }
    }
}
