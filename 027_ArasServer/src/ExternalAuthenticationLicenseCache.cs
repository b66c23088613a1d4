/*
 * Thread-safe record of databases known to be licensed for external authentication; the presence
 * of a name is the only information, since every stored value is true.
 */
using System.Collections.Concurrent;

namespace Aras.Server
{
    internal class ExternalAuthenticationLicenseCache : IExternalAuthenticationLicenseCache
    {
        private const bool CacheValue = true;
        private readonly ConcurrentDictionary<string, bool> _databaseLicenses = new();

        public void SetExternalAuthLicensedByDatabase(string databaseName)
        {
            _databaseLicenses[databaseName] = CacheValue;
        }

        public bool TryGetExternalAuthLicensedByDatabase(string databaseName)
        {
            // Keys compare ordinally and case-sensitively; entries are never removed.
            return _databaseLicenses.TryGetValue(databaseName, out var value);
        }
    }
}
