namespace Aras.Telemetry.License;

/// <summary>
/// Licence decisions per authorization token and per database; the server's licence filter fills
/// it and the checker reads it.
/// </summary>
internal interface ITelemetryLicenseCache
{
    void SetTelemetryLicensedByToken(string token, DateTimeOffset expiration, bool licensed);

    bool TryGetTelemetryLicensedByToken(string token, out bool licensed);

    void SetTelemetryLicensedByDatabase(string databaseName, bool licensed);

    bool TryGetTelemetryLicensedByDatabase(string databaseName, out bool licensed);
}
