/*
 * Binds the job service options to the JobService configuration section and validates them when
 * the host starts, so bad values stop startup. TryAddEnumerable keeps the validator from being
 * registered twice.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Aras.Server.Jobs.Configuration;

internal static class ServiceCollectionExtensions
{
	internal static string ConfigSectionName => "JobService";

	internal static void AddBackgroundJobServiceOptions(this IServiceCollection services, IConfiguration configuration)
	{
		services.AddOptions<JobServiceOptions>()
			.Bind(configuration.GetSection(ConfigSectionName))
			.ValidateOnStart();

		services.TryAddEnumerable(ServiceDescriptor.Singleton<IValidateOptions<JobServiceOptions>, JobServiceOptionsValidator>());
	}
}
