/*
 * Reports the server's version from the entry assembly, or from this type's assembly when there is
 * no entry assembly. It uses the informational version if set, else the assembly version, else
 * null.
 */
using System.Reflection;

namespace Aras.Server.Core;

/// <summary>The running server's version, taken from the server's own build.</summary>
internal sealed class ServerInfoProvider : IServerInfoProvider
{
    public ServerInfo GetServerInfo()
    {
        var assembly = Assembly.GetEntryAssembly() ?? typeof(ServerInfoProvider).Assembly;
        return new ServerInfo
        {
            Version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? assembly.GetName().Version?.ToString(),
        };
    }
}
