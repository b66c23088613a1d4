/*
 * Caches licensing answers in two ways. Per-token answers go in a memory cache whose entries
 * expire at the given time; per-database answers go in a concurrent dictionary with no expiry.
 * Dispose releases only the memory cache.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

namespace Aras.Telemetry.License;

internal class TelemetryLicenseCache : ITelemetryLicenseCache, IDisposable
{
    private readonly ConcurrentDictionary<string, bool> _databaseLicenses = new();
    private readonly IMemoryCache _tokenLicenses = new MemoryCache(new MemoryCacheOptions());

    public void SetTelemetryLicensedByToken(string token, DateTimeOffset expiration, bool licensed)
    {
        // Setting a token again replaces both its value and its expiration; once that time passes,
        // the lookup reports not found.
        _tokenLicenses.Set(token, licensed, expiration);
    }

    public bool TryGetTelemetryLicensedByToken(string token, out bool licensed)
    {
        return _tokenLicenses.TryGetValue(token, out licensed);
    }

    public void SetTelemetryLicensedByDatabase(string databaseName, bool licensed)
    {
        _databaseLicenses[databaseName] = licensed;
    }

    public bool TryGetTelemetryLicensedByDatabase(string databaseName, out bool licensed)
    {
        return _databaseLicenses.TryGetValue(databaseName, out licensed);
    }

    public void Dispose() => _tokenLicenses.Dispose();
}
