/*
 * Registers CwsServiceOptions bound to the "ConfigurableWebServices" configuration section.
 * ValidateOnStart makes any options validation run when the host starts rather than on first use.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Server.ConfigurableWebServices.Configuration;

internal static class ServiceCollectionExtensions
{
    internal static string ConfigSectionName => "ConfigurableWebServices";
    
    internal static void AddConfigurableWebServicesOptions(
        this IServiceCollection services, IConfiguration configuration)
    {
        services.AddOptions<CwsServiceOptions>()
            .Bind(configuration.GetSection(ConfigSectionName))
            .ValidateOnStart();
    }
}
