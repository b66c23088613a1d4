namespace Aras.Telemetry
{
    /// <summary>
    /// One telemetry kind (logs, metrics, traces) that registers its export when configured.
    /// </summary>
    internal interface ITelemetryExportable
    {
        bool IsAnyExporterEnabled();

        void Configure();
    }
}
