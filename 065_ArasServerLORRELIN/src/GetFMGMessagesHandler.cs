/*
 * Returns the messages of one forum message group. The request item's id selects the group; its
 * stored AML (or, for user-message groups, a generated query for the messages its user created or
 * flagged) is narrowed by the request's filter, if any, and applied. Messages whose single
 * visibility filter is a user mention are dropped. The user's private-message group is then
 * queried the same way and merged in by id, and each mentioned private message is fetched again
 * under a separate visibility condition. Invoke loads the request into one reused ItemMethod and
 * copies its result into the output document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.Security;
using System.Xml;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetFMGMessagesHandler : IActionHandler<GetFMGMessagesAction>
    {
        private readonly IErrorLookup _errorLookup;
        /// <summary>
        /// Created once and reused by every Invoke; loadAML replaces its content each time, so
        /// MethodCode reads the current request's id and filter.
        /// </summary>
        private readonly ItemMethod _itemMethod;

        /// <summary>
        /// Derives from Item so that getID, getPropertyItem, newItem and getInnovator act on the
        /// loaded request and its server connection.
        /// </summary>
        private class ItemMethod : Item
        {
            private readonly IDatabase _database;
            private readonly IErrorLookup _errorLookup;
            /// <summary>
            /// Both validators are set by the handler constructor: ApplyFMGAml uses the action
            /// validator and GetFMGAml the request validator.
            /// </summary>
            public IRequestXmlValidator ItemActionAnalysisRequestXmlValidator { get; set; }
            public IRequestXmlValidator ItemAnalysisRequestXmlValidator { get; set; }

            public ItemMethod(Aras.IOM.IServerConnection arg, IDatabase database, IErrorLookup errorLookup) : base(arg)
            {
                _database = database;
                _errorLookup = errorLookup;
            }

            /// <summary>
            /// Throws for a missing id or a failed group fetch, taking the texts from the error
            /// lookup; the group's error string is inserted into the second message.
            /// </summary>
            public Item MethodCode()
            {
                var id = this.getID();
                if (string.IsNullOrEmpty(id))
                {
                    throw new Exception(_errorLookup.Lookup("LORRELIN_GetMessagesForFMGIdNotSet"));
                }

                var fmgItem = this.GetFMG(id);
                if (fmgItem.isError())
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, _errorLookup.Lookup("LORRELIN_GetMessagesForFMG"), fmgItem.getErrorString()));
                }

                var fmgAml = GetFMGAml(fmgItem, _errorLookup);

                // The children of the request's filter item are appended to the group query here
                // and to the private-message query later.
                var filter = this.getPropertyItem("filter");
                if (filter != null)
                {
                    fmgAml = MergeRequestItems(fmgAml, filter);
                }

                // A failing apply yields an empty result rather than an exception.
                var result = ApplyFMGAml(fmgAml);

                result = RemoveMentionedMessages(result);

                // The group's user_criteria_id picks whose private messages are added.
                var userID = fmgItem.getProperty("user_criteria_id");

                result = AddPrivateMessages(userID, _errorLookup, filter, result);

                return result;
            }

            /// <summary>
            /// Appends each item of toAdd whose id is not already in source and returns source
            /// itself. Only source's original ids are checked, so a repeated id inside toAdd is
            /// appended each time.
            /// </summary>
            private static Item MergeLists(Item source, Item toAdd)
            {
                var sourceIds = new List<string>();
                for (var i = 0; i < source.getItemCount(); i++)
                {
                    var sourceItem = source.getItemByIndex(i);
                    sourceIds.Add(sourceItem.getID());
                }

                for (var p = 0; p < toAdd.getItemCount(); p++)
                {
                    var item = toAdd.getItemByIndex(p);
                    if (!sourceIds.Contains(item.getID()))
                    {
                        source.appendItem(item);
                    }
                }

                return source;
            }

            /// <summary>
            /// The indexes arrive in descending order, so removing a later item never shifts an
            /// index still to be visited. Example: mentions at 2 and 0 of three items are removed
            /// as 2, then 0.
            /// </summary>
            private Item RemoveMentionedMessages(Item fmgAml)
            {
                var mentionedMessages = GetMentionedIndexes(fmgAml);

                foreach (var mentionedIndex in mentionedMessages)
                {
                    var message = fmgAml.getItemByIndex(mentionedIndex);

                    // The last remaining item is not removed; the whole result is replaced by an
                    // empty result instead.
                    if (fmgAml.getItemCount() > 1)
                    {
                        fmgAml.removeItem(message);
                    }
                    else
                    {
                        fmgAml = this.getInnovator().newResult(string.Empty);
                    }
                }

                return fmgAml;
            }

            /// <summary>
            /// Runs only when the private-group lookup succeeds. Mentioned private messages are
            /// removed but their ids are kept and re-queried after the merge.
            /// </summary>
            private Item AddPrivateMessages(string userID, IErrorLookup errorLookup, Item filter, Item fmgAml)
            {
                var privateAml = GetPrivateMessages(userID);

                if (!privateAml.isError())
                {
                    privateAml = GetFMGAml(privateAml, errorLookup);

                    if (filter != null)
                    {
                        privateAml = MergeRequestItems(privateAml, filter);
                    }

                    var privatemessages = ApplyFMGAml(privateAml);

                    List<string> mentionedMessagesIds = new List<string>();

                    // The isNew check guards both the mention pass and the merge into fmgAml.
                    if (!privatemessages.isNew())
                    {
                        var mentionedMessages = GetMentionedIndexes(privatemessages);

                        foreach (var mentionedIndex in mentionedMessages)
                        {
                            var message = privatemessages.getItemByIndex(mentionedIndex);
                            mentionedMessagesIds.Add(message.getID());

                            if (privatemessages.getItemCount() > 1)
                            {
                                privatemessages.removeItem(message);
                            }
                            else
                            {
                                privatemessages = this.getInnovator().newResult(string.Empty);
                            }
                        }

                        // An empty result string in fmgAml means there is nothing to merge into,
                        // so the private messages replace it.
                        if (string.IsNullOrEmpty(fmgAml.getResult()))
                        {
                            fmgAml = privatemessages;
                        }
                        else
                        {
                            fmgAml = MergeLists(fmgAml, privatemessages);
                        }

                        fmgAml = this.AddMentionedMessagesToPrivateMessages(mentionedMessagesIds, fmgAml);
                    }
                }

                return fmgAml;
            }

            /// <summary>
            /// Walks from the last index down to 0. A message counts as mentioned when it has
            /// exactly one SecureMessageVisibilityFilter relationship and its classification is
            /// exactly "UserMention" by ordinal comparison.
            /// </summary>
            private static List<int> GetMentionedIndexes(Item userMessages)
            {
                var mentionedMessages = new List<int>();
                for (var i = userMessages.getItemCount() - 1; i >= 0; i--)
                {
                    var message = userMessages.getItemByIndex(i);

                    var rels = message.getRelationships("SecureMessageVisibilityFilter");

                    if (rels.getItemCount() == 1 && string.Equals(rels.getItemByIndex(0).getProperty("classification"), "UserMention", StringComparison.Ordinal))
                    {
                        mentionedMessages.Add(i);
                    }
                }

                return mentionedMessages;
            }

            /// <summary>
            /// Fetches each id again as a SecureMessage whose visibility filter has is_creator 0
            /// and a null classification, without expanding the related item. Found messages
            /// replace an empty fmgAml or are merged by id.
            /// </summary>
            private Item AddMentionedMessagesToPrivateMessages(List<string> mentionedMessages, Item fmgAml)
            {
                foreach (var messageId in mentionedMessages)
                {
                    var messageItem = this.newItem("SecureMessage", "get");

                    messageItem.setAttribute("select", "id,thread_id,disabled_on,disabled_by_id,created_on,created_on_tick,created_by_id(login_name),comments,classification,item_major_rev,item_version,item_state,item_keyed_name,item_type_id,item_type_name,item_id,item_config_id,modified_on");
                    messageItem.setID(messageId);

                    var flaggedByItem = this.newItem("SecureMessageVisibilityFilter");

                    flaggedByItem.setProperty("is_creator", "0");
                    flaggedByItem.setProperty("classification", string.Empty);
                    flaggedByItem.setPropertyAttribute("classification", "condition", "is null");
                    flaggedByItem.setAttribute("related_expand", "0");

                    messageItem.addRelationship(flaggedByItem);

                    var message = ApplyFMGAml(messageItem);

                    // An id that matches nothing under these conditions is skipped.
                    if (message.getItemCount() > 0)
                    {
                        if (string.IsNullOrEmpty(fmgAml.getResult()))
                        {
                            fmgAml = message;
                        }
                        else
                        {
                            fmgAml = MergeLists(fmgAml, message);
                        }
                    }
                }

                return fmgAml;
            }

            /// <summary>
            /// Wraps the call of item.apply(), with a protection against failure.
            /// </summary>
            /// <param name="aml">
            /// The aml.
            /// </param>
            /// <returns>
            /// The result of applying, otherwise an empty result.
            /// </returns>
            private Item ApplyFMGAml(Item aml)
            {
                // Validation runs before apply, so AML that fails validation is never applied and
                // also ends up as the empty result.
                try
                {
                    ItemActionAnalysisRequestXmlValidator.Validate(aml.dom);
                    return aml.apply();
                }
                catch
                {
                    return this.getInnovator().newResult(string.Empty);
                }
            }

            /// <summary>
            /// Deep-imports every child of the filter node into the request's own item node, so
            /// filter properties become extra criteria of that query. The aml item is changed in
            /// place.
            /// </summary>
            private static Item MergeRequestItems(Item aml, Item filter)
            {
                var sourceItemNode = aml.node;

                foreach (XmlNode c in filter.node.ChildNodes)
                {
                    var node = aml.dom.ImportNode(c, true);
                    sourceItemNode.AppendChild(node);
                }

                return aml;
            }

            /// <summary>
            /// The group_type comparison is case-insensitive. Stored AML must be non-empty and is
            /// parsed and validated before loading. The generated user-message AML is loaded
            /// without that check.
            /// </summary>
            private Item GetFMGAml(Item fmg, IErrorLookup errorLookup)
            {
                var fmgAml = this.newItem(string.Empty, string.Empty);

                string itemString;

                if (fmg.getProperty("group_type").ToUpperInvariant() == "USERMESSAGES")
                {
                    var userID = fmg.getProperty("user_criteria_id");
                    itemString = GetAmlForCreatedAndFlaggedMessagesByUser(userID);
                }
                else
                {
                    itemString = fmg.getProperty("aml");
                    if (string.IsNullOrEmpty(itemString))
                    {
                        throw new Exception(errorLookup.Lookup("LORRELIN_GetMessagesForFMGAmlIsEmpty"));
                    }
                    var requestDom = BaseXml.CreateNewXMLDocument(itemString);
                    ItemAnalysisRequestXmlValidator.Validate(requestDom);
                }

                fmgAml.loadAML(itemString);
                return fmgAml;
            }

            /// <summary>
            /// The where clause selects non-History messages that the user created or flagged, plus
            /// History messages that the user flagged. Table names come from the database, and the
            /// user id is quoted by QuoteValue. The clause is XML-escaped because it is placed
            /// inside a double-quoted attribute.
            /// </summary>
            private string GetAmlForCreatedAndFlaggedMessagesByUser(string userId)
            {
                var inn = _database.InnDatabase;
                var escapedWhereCondition = SecurityElement.Escape(string.Format(CultureInfo.InvariantCulture, @"
[SECUREMESSAGE].[ID] IN (
	SELECT		
		ssm.[ID]
	FROM
		innovator.{0} ssm
	WHERE
		(ssm.[CLASSIFICATION] IS NULL OR ssm.[CLASSIFICATION] <> 'History')
		AND (
			ssm.[CREATED_BY_ID] = '{1}'
			OR
			EXISTS (
				SELECT
					[SOURCE_ID]
				FROM
					innovator.{2} f
				WHERE
					f.[SOURCE_ID] = ssm.[ID]
					AND
					f.[FLAGGED_BY_ID] = '{1}'
			)
		)
	UNION
	SELECT
		hsm.[ID]
	FROM
		innovator.{0} hsm
	WHERE
		hsm.[CLASSIFICATION] = 'History'
		AND
		EXISTS (
			SELECT
				[SOURCE_ID]
			FROM
				innovator.{2} f
			WHERE
				f.[SOURCE_ID] = hsm.[ID]
				AND
				f.[FLAGGED_BY_ID] = '{1}'
		)
)", inn.GetTableName("SecureMessage"), SecurityElement.Escape(inn.QuoteValue(userId)), inn.GetTableName("SecureMessageFlaggedBy")));

                // Only messages with no disabled_by_id are returned.
                return string.Format(CultureInfo.InvariantCulture, @"<Item type=""SecureMessage""
select='id,thread_id,disabled_on,disabled_by_id,created_on,created_on_tick,created_by_id(login_name),comments,classification,item_major_rev,item_version,item_state,item_keyed_name,item_type_id,item_type_name,item_id,item_config_id,modified_on'
action=""get""
where=""{0}"">
	<disabled_by_id condition=""is null""/>
</Item>", escapedWhereCondition);
            }

            /// <summary>
            /// Looks up the user's ForumMessageGroup of type UserPrivateMessages. An error result
            /// is left for the caller to check.
            /// </summary>
            private Item GetPrivateMessages(string userID)
            {
                var item = this.newItem("ForumMessageGroup", "get");
                item.setProperty("user_criteria_id", userID);
                item.setProperty("group_type", "UserPrivateMessages");
                return item.apply();
            }

            /// <summary>
            /// Returns the raw apply result; MethodCode checks it for an error.
            /// </summary>
            private Item GetFMG(string id)
            {
                var item = this.newItem("ForumMessageGroup", "get");
                item.setID(id);
                return item.apply();
            }
        }

        /// <summary>
        /// The action validator is built for the get action with an empty type.
        /// </summary>
        public GetFMGMessagesHandler(IDatabase database, IErrorLookup errorLookup, IServerConnection serverConnection, IXmlValidatorFactory xmlValidatorFactory)
        {
            _errorLookup = errorLookup;

            _itemMethod = new ItemMethod(serverConnection, database, errorLookup);
            _itemMethod.ItemActionAnalysisRequestXmlValidator = xmlValidatorFactory.CreateActionRequestXmlValidator(string.Empty, "get");
            _itemMethod.ItemAnalysisRequestXmlValidator = xmlValidatorFactory.CreateRequestXmlValidator();

        }

        public void Invoke(GetFMGMessagesAction action)
        {
            XmlDocument inputDom = action.InDom;
            XmlDocument outDom = action.OutDom;

            // The request item must be present; the error lookup supplies the text otherwise.
            XmlElement requestItem = Soap.GetNotNullRequestItem(inputDom, _errorLookup);

            _itemMethod.loadAML(requestItem.OuterXml);

            Item newItem = _itemMethod.MethodCode();

            // The output document is replaced by the DOM of MethodCode's result.
            outDom.LoadXml(newItem.dom.OuterXml);
        }
    }
}
