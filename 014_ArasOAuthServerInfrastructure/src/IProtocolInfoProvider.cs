/*
 * Internal contract whose single method returns a ProtocolInfo value.
 */
using Aras.OAuth.Model;

namespace Aras.OAuth.Server.Infrastructure;

internal interface IProtocolInfoProvider
{
    ProtocolInfo GetProtocolInfo();
}
