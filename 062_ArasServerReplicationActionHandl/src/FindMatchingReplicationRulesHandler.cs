/*
 * Finds the active replication rules that apply to one file leaving a given source vault for a
 * given initiating event. It reads the file's file_type and then fetches the matching
 * ReplicationRule items, with their file-type and target-vault relationships, in one AML request.
 * The result is filtered in memory by target vaults, the current identities and file type. The
 * matches are returned keyed by rule id.
 */
using System;
using System.Collections.Generic;

using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Replication.ActionHandlers
{
    internal sealed class FindMatchingReplicationRulesHandler : IActionHandler<FindMatchingReplicationRules, Dictionary<string, Item>>
    {
        private readonly Innovator _innovator;
        private readonly IGetItem _getItem;
        private readonly IErrorLookup _errorLookup;
        private readonly ISecurityPermissions _secPermissions;

        public FindMatchingReplicationRulesHandler(
          IServerConnection serverConnection,
          IGetItem getItem,
          IErrorLookup errorLookup,
          ISecurityPermissions secPermissions)
        {
            _innovator = new Innovator(serverConnection);
            _getItem = getItem;
            _errorLookup = errorLookup;
            _secPermissions = secPermissions;
        }

        public Dictionary<string, Item> Invoke(FindMatchingReplicationRules action)
        {
            var onDemand = string.Equals(action.InitiatingEvent, "onDemand", StringComparison.Ordinal);
            // Only the file_type property of the file is fetched, and its value is compared below
            // with each rule's file-type related ids.
            var fileTypeId = BaseXml.GetNodeElement(Soap.GetNotNullResponseItem(_getItem.GetItemByCriteria("File", CriteriaType.Id, action.FileId, "file_type"), _errorLookup), "file_type");
            var replicationRuleItem = _innovator.newItem("ReplicationRule", "get");
            // related_id(id) is selected so the rule's related item id can be checked against the
            // current identity list further down.
            replicationRuleItem.setAttribute("select", "initiator_type, replication_mode, replication_time, related_id(id)");
            replicationRuleItem.setAttribute("expandRelated", "0");
            replicationRuleItem.setProperty("source_id", action.SourceVaultId);
            replicationRuleItem.setProperty("is_active", "1");
            replicationRuleItem.setProperty("initiator_type", action.InitiatingEvent);
            var fileTypeItem = _innovator.newItem("ReplicationRuleFileType", "get");
            fileTypeItem.setAttribute("select", "related_id(id)");
            // The empty get relationships make the same query return each rule's file types and
            // target vaults, so the loop reads them without further requests.
            replicationRuleItem.addRelationship(fileTypeItem);
            var targetVaultItem = _innovator.newItem("ReplicationRuleTargetVault", "get");
            targetVaultItem.setAttribute("select", "related_id(id)");
            replicationRuleItem.addRelationship(targetVaultItem);

            replicationRuleItem = replicationRuleItem.apply();
            // Only errors whose code is not "0" are thrown; an error with code "0" falls through
            // to the item loop.
            if (replicationRuleItem.isError() && !string.Equals(replicationRuleItem.getErrorCode(), "0", StringComparison.Ordinal))
            {
                throw new ReplicationException(replicationRuleItem);
            }

            var replicationRuleItemsCount = replicationRuleItem.getItemCount();
            var replicationRules = new Dictionary<string, Item>(replicationRuleItemsCount);
            for (var i = 0; i < replicationRuleItemsCount; i++)
            {
                var currentRuleItem = replicationRuleItem.getItemByIndex(i);
                // Event-driven rules with no target vault are skipped because they would produce
                // no transactions. onDemand rules are kept, since their target is taken from the
                // action rather than from the rule.
                if (!onDemand && currentRuleItem.getRelationships("ReplicationRuleTargetVault").getItemCount() <= 0)
                {
                    continue;
                }

                // A rule is kept only when its related item id appears in the current identity
                // list.
                if (!_secPermissions.IdentityListHasId(new[] { currentRuleItem.getRelatedItemID() }))
                {
                    continue;
                }

                var fileTypes = currentRuleItem.getRelationships("ReplicationRuleFileType");
                var rulesFileTypesCount = fileTypes.getItemCount();
                // A rule with no file types matches every file; otherwise one related id equal to
                // the file's file_type is enough. Example: for a rule with types A and B and a
                // file of type B, the second pass sets the match and breaks.
                var isRuleMatch = rulesFileTypesCount == 0;
                for (var fileTypeIndex = 0; fileTypeIndex <= rulesFileTypesCount - 1; fileTypeIndex++)
                {
                    if (string.Equals(fileTypes.getItemByIndex(fileTypeIndex).getRelatedItemID(), fileTypeId, StringComparison.Ordinal))
                    {
                        isRuleMatch = true;
                        break;
                    }
                }

                if (isRuleMatch)
                {
                    // Add throws ArgumentException if the same rule id comes back twice.
                    replicationRules.Add(currentRuleItem.getID(), currentRuleItem);
                }
            }

            return replicationRules;
        }
    }
}
