using System.ServiceModel;
using Aras.ConversionFramework.Diagnostics;
using Aras.ConversionFramework.TaskProcessing;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SoapCore;

namespace Aras.ConversionFramework
{
    /// <summary>
    /// The conversion server's composition in the program that hosts it (the agent service): the
    /// service the server's standard and legacy converters send a task to, at /ConversionService.
    /// </summary>
    public static class ConversionServiceExtensions
    {
        /// <summary>Its options come from the section ConversionService.</summary>
        public static IServiceCollection AddConversionService(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddSoapCore();
            services.AddHttpContextAccessor();
            services.AddHttpClient();
            services.Configure<ConversionServiceOptions>(configuration.GetSection("ConversionService"));
            services.AddSingleton<ITempFolderService, TempFolderService>();
            services.AddSingleton<IConversionPlanner, ConversionPlanner>();
            services.AddSingleton<KeepAliveManager>();
            services.AddSingleton<MetricContainer>();
            services.AddHostedService<KeepAliveBackgroundService>();
            return services.AddTransient<IConversionService, ConversionService>();
        }

        public static void MapConversionService(this IEndpointRouteBuilder endpoints) =>
            endpoints.UseSoapEndpoint<IConversionService>("/ConversionService", new BasicHttpBinding(), SoapSerializer.DataContractSerializer);
    }
}
