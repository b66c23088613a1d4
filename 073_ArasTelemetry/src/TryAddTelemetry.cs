/*
 * Runs telemetry registration as a fixed chain. It stores the caller's options, builds the logs,
 * metrics and traces exportables and the optional web client metrics exportable, configures them
 * together, then registers them as singletons. One resource description and one set of exporters
 * are created in the constructor and shared by the exportables. Each exportable binds and
 * validates its own configuration section when built, so bad exporter lists surface during
 * Execute.
 */
using Aras.Telemetry.Exporters;
using Aras.Telemetry.Exporters.WebClient.Console;
using Aras.Telemetry.Exporters.WebClient.GrafanaFaro;
using Aras.Telemetry.Logs;
using Aras.Telemetry.Metrics;
using Aras.Telemetry.Traces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System.Collections.Generic;

namespace Aras.Telemetry
{
    internal class TryAddTelemetry
    {
        private readonly IServiceCollection _services;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Set by WithOptions and read by the later steps; it stays null until Execute runs.
        /// </summary>
        private TryAddTelemetryOptions _options;
        /// <summary>
        /// Collects every exportable built in the chain, including the web client one, which is
        /// kept only here and not registered on its own.
        /// </summary>
        private readonly IList<ITelemetryExportable> _exportableTelemetries = new List<ITelemetryExportable>();

        public TryAddTelemetry(IServiceCollection services, IConfiguration configuration)
        {
            _services = services;
            _configuration = configuration;
            ResourceBuilder = OpenTelemetryResourceBuilder.Create();
            TelemetryExporters = TelemetryExporters.CreateDefault(services, configuration);
        }

        private OpenTelemetry.Resources.ResourceBuilder ResourceBuilder { get; }

        private TelemetryExporters TelemetryExporters { get; }

        private Telemetries Telemetries { get; set; }

        private LogsExportable Logs { get; set; }

        private MetricsExportable Metrics { get; set; }

        private TracesExportable Traces { get; set; }

        public void Execute(TryAddTelemetryOptions options)
        {
            // Order matters. WithOptions must run first because the next builders read _options,
            // and Configure must come before AddServices, which registers the Telemetries that
            // Configure creates.
            WithOptions(options).WithLogs().WithMetrics().WithTraces().WithWebClientTelemetry().Configure().AddServices();
        }

        private TryAddTelemetry WithOptions(TryAddTelemetryOptions options)
        {
            _options = options;
            return this;
        }

        private TryAddTelemetry WithLogs()
        {
            Logs = new LogsExportable(_services, _configuration, TelemetryExporters);
            _exportableTelemetries.Add(Logs);
            return this;
        }

        private TryAddTelemetry WithMetrics()
        {
            Metrics = new MetricsExportable(_services, _configuration, TelemetryExporters, ResourceBuilder, _options.MeterName);
            _exportableTelemetries.Add(Metrics);
            return this;
        }

        private TryAddTelemetry WithTraces()
        {
            Traces = new TracesExportable(_services, _configuration, TelemetryExporters, ResourceBuilder, _options.UseTelemetryLicensing);
            _exportableTelemetries.Add(Traces);
            return this;
        }

        private TryAddTelemetry WithWebClientTelemetry()
        {
            if (_options.EnableWebClientTelemetry)
            {
                _exportableTelemetries.Add(new Aras.Telemetry.WebClient.Metrics.MetricsExportable(_services, _configuration, TelemetryExporters, Exporters.WebClient.TelemetryExporters.CreateDefault(_services, _configuration)));
            }
            return this;
        }

        private TryAddTelemetry Configure()
        {
            // Licensing services are added inside this constructor, so it must receive the
            // complete exportable list.
            Telemetries = new Telemetries(_services, _exportableTelemetries, _options.UseTelemetryLicensing).Configure();
            return this;
        }

        private void AddServices()
        {
            // Registered as their concrete types; the instances are the ones already built and
            // configured.
            _services.AddSingleton(Logs);
            _services.AddSingleton(Metrics);
            _services.AddSingleton(Traces);
            _ = _services.AddSingleton(Telemetries);
            AddWebClientTelemetryServices();
        }

        private void AddWebClientTelemetryServices()
        {
            if (_options.EnableWebClientTelemetry)
            {
                // The factory runs on first resolve. It reads metrics, console and Grafana Faro
                // settings from the options system, while the AppInsights and OTLP settings come
                // from the exporters built at startup.
                _services.AddSingleton(serviceProvider =>
                {
                    return new Aras.Telemetry.WebClient.TelemetryOptions
                    {
                        Metrics = serviceProvider.GetRequiredService<IOptions<Aras.Telemetry.WebClient.Metrics.MetricsOptions>>().Value,
                        Exporters =
                        {
                            AppInsights = TelemetryExporters.AppInsights.Options,
                            Otlp = TelemetryExporters.Otlp.Options.Values,
                            Console = serviceProvider.GetRequiredService<IOptions<ConsoleExporterOptions>>().Value,
                            GrafanaFaro = serviceProvider.GetRequiredService<IOptions<GrafanaFaroExporterOptions>>().Value
                        }
                    };
                });
            }
        }
    }
}
