/*
 * Resolves which vault the logged-on user reads from first. It loads the user with their
 * ReadPriority relationships and default_vault in one AML get. It returns the related vault with
 * the lowest priority number, or default_vault when there are no ReadPriority rows. The action
 * record carries no data because the user is taken from the logon info.
 */
using System.Globalization;
using System.Security;

using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Replication.ActionHandlers
{
    internal sealed record GetVaultWithHighestReadPriority : IAction<string>;

    internal sealed class GetVaultWithHighestReadPriorityHandler : IActionHandler<GetVaultWithHighestReadPriority, string>
    {
        private readonly Innovator _innovator;
        private readonly ILogonUserInfo _logonUserInfo;

        public GetVaultWithHighestReadPriorityHandler(
            IServerConnection serverConnection,
            ILogonUserInfo logonUserInfo)
        {
            _innovator = new Innovator(serverConnection);
            _logonUserInfo = logonUserInfo;
        }

        public string Invoke(GetVaultWithHighestReadPriority action)
        {
            var amlGetUser = string.Format(
                CultureInfo.InvariantCulture,
                "<Item type='User' id='{0}' select='default_vault' config_path='ReadPriority' " +
                "levels='1' action='get'/>",
                SecurityElement.Escape(_logonUserInfo.ArasUserId));
            var itemUser = _innovator.newItem();
            itemUser.loadAML(amlGetUser);
            var resultUser = itemUser.apply();
            if (resultUser.isError())
            {
                throw new ReplicationException(
                    "RequestProcessor: Failed to execute AML:\\n " + amlGetUser + "\\n\\n" +
                    "Error: " + resultUser.getErrorString());
            }

            var relatedVaults = resultUser.getRelationships("ReadPriority");
            var vaultCount = relatedVaults.getItemCount();
            if (vaultCount > 0)
            {
                string resultVaultId = null;
                // The search starts at int.MaxValue and replaces the result only on a strictly
                // smaller value, so ties keep the earlier row. Example: priorities 3, 1, 1 give
                // the vault of the second row.
                var resultVaultPriority = int.MaxValue;
                for (var i = 0; i < vaultCount; i++)
                {
                    var relatedVaultItem = relatedVaults.getItemByIndex(i);
                    // int.Parse throws if a priority is missing or is not an integer.
                    var vaultPriority = int.Parse(
                        relatedVaultItem.getProperty("priority"),
                        NumberStyles.Integer,
                        CultureInfo.InvariantCulture);
                    if (resultVaultPriority > vaultPriority)
                    {
                        resultVaultPriority = vaultPriority;
                        resultVaultId = relatedVaultItem.getRelatedItemID();
                    }
                }

                return resultVaultId;
            }

            return resultUser.getProperty("default_vault");
        }
    }
}
