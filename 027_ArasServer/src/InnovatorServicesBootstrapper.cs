using Aras.Server.Core;

namespace Aras.Server
{
    /// <summary>
    /// Runs, once the container is built and before the first request, the configuration that the
    /// server's static services need.
    /// </summary>
    internal class InnovatorServicesBootstrapper
    {
        private readonly ISessionI18nProvider _sessionI18nProvider;

        public InnovatorServicesBootstrapper(ISessionI18nProvider sessionI18nProvider)
        {
            _sessionI18nProvider = sessionI18nProvider;
        }

        public void Configure()
        {
            // The property SQL builders take the session's i18n provider. This waits for the core's
            // get-item SQL builders (028), which no part holds yet:
            // PropertyInfoSqlBuilderFactoryConfigurator.Configure(_sessionI18nProvider);
        }
    }
}
