using Aras.Server.Core;
using Aras.Server.Core.MetaDataInfo.PropertyInfo.ServiceLocator;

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
            // The property SQL builders take the session's i18n provider.
            PropertyInfoSqlBuilderFactoryConfigurator.Configure(_sessionI18nProvider);
        }
    }
}
