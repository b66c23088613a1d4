/*
 * Picks the vault to replicate a file from, using all Located records for the file fetched once up
 * front. It first tries the vaults in the item's Located relationships in document order and
 * returns the first one where the file is not stale. If none qualifies, only an onEvent request
 * falls back to GetFirstNotStaleVault over the same records; any other event gets null.
 */
using System;
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Replication.ActionHandlers
{
    internal sealed class FindSourceVaultHandler : IActionHandler<FindSourceVault, string>
    {
        private readonly IActionProcessor _actionProcessor;

        public FindSourceVaultHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public string Invoke(FindSourceVault action)
        {
            var allLocated = _actionProcessor.Process(new GetAllLocated(action.FileId));
            foreach (XmlElement vaultIdElement in action
                .Item
                .SelectNodes("Relationships/Item[@type='Located']/related_id/Item[@type = 'Vault']"))
            {
                var vaultId = vaultIdElement.GetAttribute("id");
                if (!_actionProcessor.Process(new IsFileStaleInVault(action.FileId, vaultId, allLocated)))
                {
                    return vaultId;
                }
            }

            if (!string.Equals(action.InitiatingEvent, "onEvent", StringComparison.Ordinal))
            {
                return null;
            }

            return _actionProcessor.Process(new GetFirstNotStaleVault(action.FileId, allLocated));
        }
    }
}
