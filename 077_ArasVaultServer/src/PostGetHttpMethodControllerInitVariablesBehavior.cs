/*
 * Initializes request variables for POST-based downloads using only the base setup and the
 * validation check, without the GET default action or the anonymous-access rule.
 */
using Aras.Vault.Server.Plugins.Abstractions;

namespace Aras.Vault.Server
{
    internal class PostGetHttpMethodControllerInitVariablesBehavior: BaseInitVariablesBehavior
    {
        public PostGetHttpMethodControllerInitVariablesBehavior(VaultServer server,
            IInnovatorServerUrlProvider innovatorServerUrlProvider) : base(server, innovatorServerUrlProvider)
        {
        }

        public override bool InitGlobalVariables()
        {
            base.InitGlobalVariables();

            CheckGlobalVariables();

            return true;
        }
    }
}
