/*
 * Expands one replication request into per-vault transactions by dispatching one
 * CreateReplicationTxnForTargetVault action per target vault id through the action processor. All
 * of this runs under an Administrators identity grant. For an onDemand rule the single target is
 * the highest-read-priority vault supplied on the action. For any other rule the targets are the
 * related ids of the rule's ReplicationRuleTargetVault relationships.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System;
using System.Collections.Generic;

namespace Aras.Server.Replication.ActionHandlers
{
    internal sealed class CreateReplicationTxnsHandler : IActionHandler<CreateReplicationTxns>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly ISecurityPermissions _secPermissions;

        public CreateReplicationTxnsHandler(
          IActionProcessor actionProcessor,
          ISecurityPermissions secPermissions)
        {
            _actionProcessor = actionProcessor;
            _secPermissions = secPermissions;
        }

        public void Invoke(CreateReplicationTxns action)
        {
            // The grant is disposed when the using block ends, so the rule reads and every
            // dispatched action run inside it.
            using (_secPermissions.GrantIdentity(SysIdentities.Administrators))
            {
                var initiatorType = action.ReplicationRule.getProperty("initiator_type");
                var vaultIds = new List<string>();
                // The comparison is ordinal, so a value that differs only in case, or a null
                // initiator type, takes the target-vault branch.
                if (string.Equals(initiatorType, "onDemand", StringComparison.Ordinal))
                {
                    vaultIds.Add(action.VaultWithHighestReadPriority);
                }
                else
                {
                    var targetVaults = action.ReplicationRule.getRelationships("ReplicationRuleTargetVault");
                    for (var i = 0; i < targetVaults.getItemCount(); i++)
                    {
                        vaultIds.Add(targetVaults.getItemByIndex(i).getRelatedItemID());
                    }
                }

                // An event-driven rule with no target vault relationships leaves the list empty,
                // and then nothing is dispatched.
                foreach (var vaultId in vaultIds)
                {
                    _actionProcessor.Process(new CreateReplicationTxnForTargetVault(
                        action.FileId,
                        action.ReplicationRule,
                        action.SourceVaultId,
                        vaultId));
                }
            }
        }
    }
}
