/*
 * Wraps the server configuration given at construction and returns the same instance on every
 * GetConfig call.
 */
namespace Aras.Server.Core.Configuration
{
    /// <summary>Hands the server configuration to singletons.</summary>
    internal interface IInnovatorServerConfigProvider
    {
        IInnovatorServerConfig GetConfig();
    }

    internal class InnovatorServerConfigProvider : IInnovatorServerConfigProvider
    {
        private readonly IInnovatorServerConfig _config;

        public InnovatorServerConfigProvider(IInnovatorServerConfig config)
        {
            _config = config;
        }

        public IInnovatorServerConfig GetConfig() => _config;
    }
}
