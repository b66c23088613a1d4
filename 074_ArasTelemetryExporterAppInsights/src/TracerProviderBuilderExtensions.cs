using System;
using OpenTelemetry;
using OpenTelemetry.Trace;

namespace Aras.Telemetry.Exporter.AppInsights
{
    /// <summary>
    /// Extension methods to simplify registering of Azure Monitor exporter.
    /// </summary>
    internal static class TracerProviderBuilderExtensions
    {
        /// <summary>
        /// Adds Azure Monitor trace exporter to the TracerProvider.
        /// </summary>
        /// <param name="builder"><see cref="TracerProviderBuilder"/> builder to use.</param>
        /// <param name="connectionString">Application Insights connection string.</param>
        /// <returns>The instance of <see cref="TracerProviderBuilder"/> to chain the calls.</returns>
        internal static TracerProviderBuilder AddAppInsightsExporter(this TracerProviderBuilder builder, string connectionString)
        {
            // The connection string is not checked here; it is passed through unchanged to the
            // Application Insights configuration.
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            var exporter = new AppInsightsExporter(connectionString);

            // The simple processor exports each Activity synchronously as it ends, one item per
            // batch, instead of queuing spans for later.
            return builder.AddProcessor(new SimpleActivityExportProcessor(exporter));
        }
    }
}
