/*
 * Always reports the Standard protocol info, whatever the request or configuration.
 */
using Aras.OAuth.Model;
using Aras.OAuth.Server.Infrastructure;

namespace Aras.OAuth.Server
{
    internal class StandardProtocolInfoProvider : IProtocolInfoProvider
    {
        public ProtocolInfo GetProtocolInfo()
        {
            return ProtocolInfo.Standard;
        }
    }
}
