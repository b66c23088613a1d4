/*
 * Chooses the per-request initialisation behaviour from the HTTP method name and gives it the
 * shared Innovator URL provider.
 */
using Aras.Vault.Server.Plugins.Abstractions;

namespace Aras.Vault.Server
{
    internal class HttpMethodControllerInitVariablesBehaviorFactory : IHttpMethodControllerInitVariablesBehaviorFactory
    {
        private readonly IInnovatorServerUrlProvider _innovatorServerUrlProvider;

        public HttpMethodControllerInitVariablesBehaviorFactory(IInnovatorServerUrlProvider innovatorServerUrlProvider)
        {
            _innovatorServerUrlProvider = innovatorServerUrlProvider;
        }

        public BaseInitVariablesBehavior CreateInitVariablesBehavior(string method, VaultServer server)
        {
            // Matching is exact and case-sensitive. "HEAD", "GET" and "POST" each get their own
            // class, and any other method, including "get", returns null, which the caller must
            // handle.
            return method switch
            {
                "HEAD" => new HeadHttpMethodControllerInitVariablesBehavior(server, _innovatorServerUrlProvider),
                "GET" => new GetHttpMethodControllerInitVariablesBehavior(server, _innovatorServerUrlProvider),
                "POST" => new PostGetHttpMethodControllerInitVariablesBehavior(server, _innovatorServerUrlProvider),
                _ => null,
            };
        }
    }
}
