/*
 * Handles HEAD requests by reusing the GET initialization, but only when the query string has
 * parameters.
 */
using Aras.Vault.Server.Plugins.Abstractions;

namespace Aras.Vault.Server
{
    internal class HeadHttpMethodControllerInitVariablesBehavior : GetHttpMethodControllerInitVariablesBehavior
    {
        public HeadHttpMethodControllerInitVariablesBehavior(VaultServer server,
            IInnovatorServerUrlProvider innovatorServerUrlProvider) : base(server, innovatorServerUrlProvider)
        {
        }

        public override bool InitGlobalVariables()
        {
            // With an empty query string this returns false, so the GET defaults and checks are
            // never applied.
            if (Vault.Request.HttpRequest.Query.Count == 0)
            {
                return false;
            }

            base.InitGlobalVariables();
            return true;
        }
    }
}
