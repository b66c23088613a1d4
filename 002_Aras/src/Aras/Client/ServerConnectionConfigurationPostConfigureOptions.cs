/*
 * A post-configure hook that sets InnovatorServerUrl on every ServerConnectionConfiguration,
 * whatever its name. The value is the provider's base URL followed by "innovatorserver.aspx", and
 * it replaces anything set by earlier configuration.
 */
using Aras.IOM.ServerExtensions;
using Microsoft.Extensions.Options;

namespace Aras.Client
{
    internal class ServerConnectionConfigurationPostConfigureOptions : IPostConfigureOptions<ServerConnectionConfiguration>
    {
        private readonly IInnovatorServerUrlProvider _innovatorServerUrlProvider;

        public ServerConnectionConfigurationPostConfigureOptions(IInnovatorServerUrlProvider innovatorServerUrlProvider)
        {
            _innovatorServerUrlProvider = innovatorServerUrlProvider;
        }

        public void PostConfigure(string name, ServerConnectionConfiguration options)
        {
            // This is plain concatenation, so the base URL must end with '/'. For example, "/app/"
            // becomes "/app/innovatorserver.aspx".
            var innovatorServerUrl = _innovatorServerUrlProvider.GetInnovatorServerBaseUrl() + "innovatorserver.aspx";
            options.InnovatorServerUrl = innovatorServerUrl;
        }
    }
}
