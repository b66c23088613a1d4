/*
 * Sends each exported batch of Activity spans to Application Insights through one TelemetryClient.
 * The constructor builds a TelemetryConfiguration from the connection string and, when asked,
 * wires a QuickPulse processor into its processor chain before creating the client. The first
 * Export copies the provider's resource attributes onto the client context once; every Export then
 * routes each activity by kind to request or dependency telemetry, followed by its events. Dispose
 * releases the QuickPulse module and the configuration, once.
 */
using System;
using System.Diagnostics;
using OpenTelemetry;
using OpenTelemetry.Trace;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.PerfCounterCollector.QuickPulse;

namespace Aras.Telemetry.Exporter.AppInsights
{
    internal class AppInsightsExporter : BaseExporter<Activity>
    {
        private readonly TelemetryConfiguration _configuration;
        /// <summary>
        /// Set after the first Export has copied the resource attributes, so later batches skip
        /// that work.
        /// </summary>
        private bool _clientInitialized = false;
        private bool _disposed = false;

        public AppInsightsExporter(string connectionString, bool enableQuickPulse = true)
        {
            _configuration = TelemetryConfiguration.CreateDefault();
            _configuration.ConnectionString = connectionString;

            // The processor chain is built on _configuration before the client below is created
            // from it.
            if (enableQuickPulse)
            {
                this.InitQuickPulseTelemetryModule(_configuration);
            }

            TelemetryClient = new TelemetryClient(_configuration);
        }

        internal TelemetryClient TelemetryClient { get; }

        internal QuickPulseTelemetryModule QuickPulseTelemetryModule { get; private set; }

        /// <summary>
        /// Client context setup runs before the loop, so the first batch already carries role name,
        /// version and global properties.
        /// </summary>
        public override ExportResult Export(in Batch<Activity> batch)
        {
            this.InitializeClient();

            try
            {
                foreach (var activity in batch)
                {
                    // Server and Consumer spans become requests; Internal, Client and Producer
                    // spans become dependencies.
                    switch (activity.Kind)
                    {
                        case ActivityKind.Server:
                        case ActivityKind.Consumer:
                            this.ExportRequest(activity);
                            this.ExportEvents(activity);
                            break;

                        case ActivityKind.Internal:
                        case ActivityKind.Client:
                        case ActivityKind.Producer:
                            this.ExportDependency(activity);
                            this.ExportEvents(activity);
                            break;
                    }
                }
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch
            {
                // Any exception stops the loop, so later activities in the batch are not sent,
                // while items already tracked stay tracked.
                return ExportResult.Failure;
            }
#pragma warning restore CA1031 // Do not catch general exception types

            return ExportResult.Success;
        }

        private void ExportRequest(Activity activity)
        {
            var requestTelemetry = activity.ToRequestTelemetry();

            this.TelemetryClient.TrackRequest(requestTelemetry);
        }

        private void ExportEvents(Activity activity)
        {
            foreach (var @event in activity.Events)
            {
                var eventTelemetry = @event.ToEventTelemetry(activity);

                this.TelemetryClient.TrackEvent(eventTelemetry);
            }
        }

        private void ExportDependency(Activity activity)
        {
            var requestTelemetry = activity.ToDependencyTelemetry();

            this.TelemetryClient.TrackDependency(requestTelemetry);
        }

        /// <summary>
        /// The _disposed guard releases the owned module and configuration only on the first call,
        /// but base.Dispose still runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    this.QuickPulseTelemetryModule?.Dispose();
                    this._configuration?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The Use factory runs during Build, which stores the created processor in the local so it
        /// can be registered with the module afterwards.
        /// </summary>
        private void InitQuickPulseTelemetryModule(TelemetryConfiguration configuration)
        {
            QuickPulseTelemetryProcessor quickPulseProcessor = null;

            _configuration.TelemetryProcessorChainBuilder
                .Use((next) =>
                {
                    quickPulseProcessor = new QuickPulseTelemetryProcessor(next);

                    return quickPulseProcessor;
                })
                .Build();

            // The module is initialized with the same configuration whose chain holds the
            // processor.
            this.QuickPulseTelemetryModule = new QuickPulseTelemetryModule();
            this.QuickPulseTelemetryModule.Initialize(configuration);
            this.QuickPulseTelemetryModule.RegisterTelemetryProcessor(quickPulseProcessor);
        }

        /// <summary>
        /// This is required to be initialized after open telemetry is started.
        /// TelemetryClient is using a TelemetryConfiguration. TelemetryConfiguration.Active is set to null that caused OTel Instrumentation suppress to not work together with Application Insights
        /// <see href="https://github.com/Azure/azure-sdk-for-net/blob/main/sdk/monitor/Azure.Monitor.OpenTelemetry.Exporter/src/Internals/AzureMonitorConverter.cs#L170-L175"/>
        /// </summary>
        private void InitializeClient()
        {
            if (this._clientInitialized)
            {
                return;
            }

            // ParentProvider is set once the exporter is attached to a provider, which is why the
            // resource is read here and not in the constructor.
            var resource = this.ParentProvider.GetResource();

            foreach (var attribute in resource.Attributes)
            {
                var attributeValue = attribute.Value.ToString();
                // For example, service.name "orders" sets RoleName to "orders", service.version
                // goes to the component version, and any other key, such as host.name, is added to
                // GlobalProperties and stamped on every item.
                switch (attribute.Key)
                {
                    case "service.version":
                        this.TelemetryClient.Context.Component.Version = attributeValue;
                        break;
                    case "service.name":
                        this.TelemetryClient.Context.Cloud.RoleName = attributeValue;
                        break;
                    default:
                        this.TelemetryClient.Context.GlobalProperties[attribute.Key] = attributeValue;
                        break;
                }
            }

            this._clientInitialized = true;
        }
    }
}
