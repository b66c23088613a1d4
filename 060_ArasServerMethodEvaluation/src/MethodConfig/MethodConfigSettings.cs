/*
 * Resolves the physical path of the method configuration file. It reads the method_config
 * operating parameter on each call, with 'method-config.xml' as the default, and maps the value
 * through ServerMapPath.
 */
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.MethodEvaluation.MethodConfig
{
    internal sealed class MethodConfigSettings : IMethodConfigSettings
    {
        private readonly IServerEnvironment _serverEnvironment;

        public MethodConfigSettings(IServerEnvironment serverEnvironment)
        {
            this._serverEnvironment = serverEnvironment;
        }

        public string GetMethodConfigName()
        {
            var parameterValue = Conversions.ToString(this._serverEnvironment.ServerConfig.GetOperatingParameter("method_config", "method-config.xml"));
            return this._serverEnvironment.ServerMapPath(parameterValue);
        }
    }
}
