/*
 * Runs after the other configuration of the IdentityServer options and replaces the discovery
 * options, so the discovery document advertises the protocol version and how clients should
 * authenticate. The version comes from an assembly attribute, and the protocol details come from
 * the protocol info provider, read when the options are built.
 */
using System.Collections.Generic;
using System.Reflection;
using Aras.OAuth.Model;
using Aras.OAuth.Server.Infrastructure;
using IdentityServer4.Configuration;
using Microsoft.Extensions.Options;

namespace Aras.OAuth.Server
{
    internal class IdentityServerPostConfigureOptions : IPostConfigureOptions<IdentityServerOptions>
    {
        private readonly IProtocolInfoProvider _protocolInfoProvider;

        public IdentityServerPostConfigureOptions(IProtocolInfoProvider protocolInfoProvider)
        {
            _protocolInfoProvider = protocolInfoProvider;
        }

        public void PostConfigure(string name, IdentityServerOptions options)
        {
            // A new DiscoveryOptions object is assigned as a whole, so any discovery settings made
            // earlier are discarded rather than merged.
            options.Discovery = CreateDiscoveryOptions(_protocolInfoProvider);
        }

        private static DiscoveryOptions CreateDiscoveryOptions(IProtocolInfoProvider protocolInfoProvider)
        {
            var protocolVersion = GetProtocolVersion();
            var protocolInfo = protocolInfoProvider.GetProtocolInfo();

            // These entries appear nested under protocol_info in the discovery JSON; protocol_type
            // is the enum name, e.g. "OAuth".
            var authProtocolDTO = new Dictionary<string, object>
            {
                { "protocol_type", protocolInfo.ProtocolType.ToString() },
                { "authorization_header", protocolInfo.AuthorizationHeader },
                { "www_authenticate_header", protocolInfo.WwwAuthenticateHeader },
                { "unauthorized_status_code", protocolInfo.UnauthorizedStatusCode }
            };

            var customEntries = new Dictionary<string, object>
            {
                { "protocol_version", protocolVersion },
                { "protocol_info", authProtocolDTO },
            };

            // The discovery response may be cached for 180 seconds, so a protocol change can take
            // up to three minutes to reach clients.
            var discoveryOptions = new DiscoveryOptions
            {
                CustomEntries = customEntries,
                ResponseCacheInterval = 180
            };

            return discoveryOptions;
        }

        private static string GetProtocolVersion()
        {
            var versionAssembly = typeof(ProtocolVersionAttribute).Assembly;
            // Throws NullReferenceException when the assembly that defines
            // ProtocolVersionAttribute does not carry the attribute.
            var protocolVersionAttribute = versionAssembly.GetCustomAttribute<ProtocolVersionAttribute>();
            return protocolVersionAttribute.ProtocolVersion;
        }
    }
}
