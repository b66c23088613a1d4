/*
 * Creates or removes certificate expiration notifications for a target identity, optionally
 * letting the created ones expire.
 */
using System;

namespace Aras.Server.Services
{
    internal interface ICertificateLifetimeStatusChangedNotifications
    {
        void Create(string targetIdentityId, DateTime certificateExpirationDate, bool shouldExpire = true);

        void Delete(string targetIdentityId);
    }
}
