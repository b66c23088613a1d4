/*
 * Records databases licensed for external authentication and reports, by database name, whether
 * one was recorded.
 */
using Microsoft.Extensions.Caching.Memory;

namespace Aras.Server
{
    internal interface IExternalAuthenticationLicenseCache
    {
        void SetExternalAuthLicensedByDatabase(string databaseName);
        bool TryGetExternalAuthLicensedByDatabase(string databaseName);
    }
}
