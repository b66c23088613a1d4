/*
 * Always reports the custom protocol description whenever protocol information is requested.
 */
using Aras.OAuth.Model;
using Aras.OAuth.Server.Infrastructure;

namespace Aras.OAuth.Server.Plugins.CustomProtocol;

internal class CustomProtocolInfoProvider: IProtocolInfoProvider
{
    public ProtocolInfo GetProtocolInfo() => ProtocolInfo.Custom;
}
