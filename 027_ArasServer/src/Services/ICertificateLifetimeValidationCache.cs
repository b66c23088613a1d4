/*
 * Remembers which user and database pairs were validated, each entry lasting the given time span
 * from when it is set.
 */
using System;
using System.Collections.Concurrent;

namespace Aras.Server.Services
{
    internal interface ICertificateLifetimeValidationCache
    {
        bool Validated(string userId, string databaseName);
    
        bool SetValidated(string userId, string databaseName, TimeSpan absoluteExpirationRelativeToNow);
    }
}
