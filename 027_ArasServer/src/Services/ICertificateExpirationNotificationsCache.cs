/*
 * Caches, per database and identity, whether certificate expiration notifications exist in the
 * database; TryGetValue reports a hit and returns the stored flag.
 */
using Microsoft.Extensions.Caching.Memory;
using System.Security.Cryptography;

namespace Aras.Server.Services
{
    internal interface ICertificateExpirationNotificationsCache
    {
        bool TryGetValue(string databaseName, string identityId, out bool areNotificationsInDatabase);

        void SetValue(string databaseName, string identityId, bool areNotificationsInDatabase);
    }
}
