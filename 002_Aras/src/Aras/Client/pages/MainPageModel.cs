/*
 * Supplies the main page with the caching flag, an optional Application Insights key, the
 * telemetry options as JSON and the setup header. The constructor reads all services from the
 * provider once, while OnGet builds the header from the current request URL on each GET.
 */
using System;
using System.Text.Json;
using Aras.Telemetry;
using Aras.Telemetry.Exporters.AppInsights;
using Aras.Telemetry.Traces;
using Aras.Telemetry.WebClient;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Aras.Client.pages
{
    public class MainPageModel : PageModel
    {
        private IClientConfig _clientConfig;

        public MainPageModel(IServiceProvider serviceProvider)
        {
            _clientConfig = serviceProvider.GetService<IClientConfig>();

            WithAppInsightsInstrumentationKey(serviceProvider);
            WithTelemetryOptionsJson(serviceProvider);
        }

        public bool IsCacheDisabled => _clientConfig.CachingIsDisabled;

        public string AppInsightsInstrumentationKey { get; private set; }

        public InitialSetupHeaderModel InitialSetupHeaderModel { get; private set; }

        public string TelemetryOptionsJson { get; private set; }

        public void OnGet()
        {
            // The full display URL, including scheme, host and query, is what the header's
            // UtilsModel is built from.
            var uri = Request.GetDisplayUrl();
            InitialSetupHeaderModel = new InitialSetupHeaderModel(uri);
        }

        /// <summary>
        /// The key is set only when a TracesExportable is registered and its Application Insights
        /// exporter is enabled; otherwise it stays null.
        /// </summary>
        private void WithAppInsightsInstrumentationKey(IServiceProvider serviceProvider)
        {
            var tracesExportable = serviceProvider.GetService<TracesExportable>();
            if (tracesExportable != null && tracesExportable.IsAppInsightsExporterEnabled())
            {
                AppInsightsExporterOptions appInsightsExporterOptions = serviceProvider
                    .GetRequiredService<IOptions<AppInsightsExporterOptions>>().Value;
                AppInsightsInstrumentationKey = appInsightsExporterOptions.InstrumentationKey;
            }
        }

        private void WithTelemetryOptionsJson(IServiceProvider serviceProvider)
        {
            // Falls back to default TelemetryOptions when none is registered, so the page always
            // gets a JSON object.
            var telemetryOptions = serviceProvider.GetService<Telemetry.WebClient.TelemetryOptions>() ?? new Telemetry.WebClient.TelemetryOptions();
            TelemetryOptionsJson = JsonSerializer.Serialize(telemetryOptions, Aras.Telemetry.TelemetryOptionsJson.SerializerOptions);
        }
    }
}
