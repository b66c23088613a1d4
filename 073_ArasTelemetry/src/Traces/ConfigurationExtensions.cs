/*
 * Binds the Tracing configuration section into a fresh TracingConfiguration and fills in the SQL
 * client statement setting when it is left unset.
 */
using Microsoft.Extensions.Configuration;

namespace Aras.Telemetry.Traces
{
    internal static class ConfigurationExtensions
    {
        internal static TracingConfiguration BindToTracingOptions(this IConfiguration configuration)
        {
            TracingConfiguration options = new TracingConfiguration();
            configuration.GetSection("Tracing").Bind(options);

            // With Enabled true and no SetDbStatementForText key, the setting becomes true; an
            // explicit false is kept.
            if (!options.Instrumentation.SqlClient.SetDbStatementForText.HasValue)
            {
                // SetDbStatementForText takes the same value as Enabled
                // if it is not set
                options.Instrumentation.SqlClient.SetDbStatementForText = options.Instrumentation.SqlClient.Enabled;
            }

            return options;
        }
    }
}
