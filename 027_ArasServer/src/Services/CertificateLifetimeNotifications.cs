/*
 * Manages the popup messages that warn an identity about the signing certificate's expiration.
 * CertificateLifetimeNotifications creates and deletes Message items through
 * INotificationsManager. The pre-expired and expired subclasses fix the message and title names.
 * They use a memory cache to remember, per database and identity, whether their notice is already
 * stored, so repeated Create or Delete calls reach the database only once. A second cache records,
 * for a given time, which user and database pairs were validated.
 */
using System;
using System.Globalization;
using Aras.I18NUtils;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Caching.Memory;

namespace Aras.Server.Services
{
    /// <summary>
    /// Notifications (Message items) about the signing certificate's expiration date.
    /// </summary>
    internal class CertificateLifetimeNotifications : INotificationService
    {
        private readonly INotificationsManager _notificationsManager;
        private readonly IErrorLookup _errorLookup;

        public CertificateLifetimeNotifications(INotificationsManager notificationsManager, IErrorLookup errorLookup)
        {
            _notificationsManager = notificationsManager;
            _errorLookup = errorLookup;
        }

        public void CreateNotifications(string targetIdentityId, DateTime eventDate, string notificationMessageName = null,
            string notificationTitleName = null, bool shouldExpire = true)
        {
            // ExpirationDate is set only when shouldExpire is true. The event date goes into the
            // looked-up message text in the invariant short date form MM/dd/yyyy.
            _notificationsManager.CreateNotification(new NotificationMessageProperties
            {
                Acknowledge = NotificationAcknowledge.Once,
                ExpirationDate = shouldExpire ? DateTimeConverter.ToLocalString(null, eventDate) : null,
                ShowOkButton = true,
                Priority = int.MaxValue,
                TargetId = targetIdentityId,
                Text = _errorLookup.Lookup(notificationMessageName, eventDate.ToString("d", CultureInfo.InvariantCulture)),
                Title = _errorLookup.Lookup(notificationTitleName),
                Type = NotificationType.Popup,
            });
        }

        public void DeleteNotifications(string targetIdentityId, string notificationTitleName = null)
        {
            // Single quotes in the identity id and the title are doubled so they stay inside the
            // quoted values, and a null identity id gives target=''. Without a title name the
            // filter matches on target alone.
            var searchCriteria = $"target='{targetIdentityId?.Replace("'", "''")}'";
            if (notificationTitleName != null)
            {
                searchCriteria += $" and title='{_errorLookup.Lookup(notificationTitleName)?.Replace("'", "''")}'";
            }

            _notificationsManager.DeleteNotifications(searchCriteria);
        }
    }

    /// <summary>
    /// One kind of certificate notice. The cache remembers, per database and identity, whether the
    /// notice is in the database, so it is created and deleted once.
    /// </summary>
    internal abstract class CertificateLifetimeStatusChangedNotifications : ICertificateLifetimeStatusChangedNotifications
    {
        private readonly CertificateLifetimeNotifications _notifications;
        private readonly ICertificateExpirationNotificationsCache _cache;
        private readonly IDatabase _database;
        private readonly string _messageName;
        private readonly string _titleName;

        protected CertificateLifetimeStatusChangedNotifications(CertificateLifetimeNotifications notifications,
            ICertificateExpirationNotificationsCache cache, IDatabase database, string messageName, string titleName)
        {
            _notifications = notifications;
            _cache = cache;
            _database = database;
            _messageName = messageName;
            _titleName = titleName;
        }

        public void Create(string targetIdentityId, DateTime certificateExpirationDate, bool shouldExpire = true)
        {
            // A cached true means the notice is already stored, so nothing is created. A cached
            // false or a missing entry creates the notice and then records true. Delete mirrors
            // this and skips only on a cached false, so an identity not yet seen still triggers
            // one delete.
            if (_cache.TryGetValue(_database.Id, CacheKey(targetIdentityId), out var exist) && exist)
            {
                return;
            }

            _notifications.CreateNotifications(targetIdentityId, certificateExpirationDate, _messageName, _titleName, shouldExpire);
            _cache.SetValue(_database.Id, CacheKey(targetIdentityId), true);
        }

        public void Delete(string targetIdentityId)
        {
            if (_cache.TryGetValue(_database.Id, CacheKey(targetIdentityId), out var exist) && !exist)
            {
                return;
            }

            _notifications.DeleteNotifications(targetIdentityId, _titleName);
            // Recording false after the delete lets a later Create add the notice again.
            _cache.SetValue(_database.Id, CacheKey(targetIdentityId), false);
        }

        /// <summary>
        /// The title name is part of the key, so the pre-expired and expired notices of one
        /// identity are tracked separately, as "id/SigningCertificateExpiredTitle" and so on.
        /// </summary>
        private string CacheKey(string targetIdentityId) => targetIdentityId + "/" + _titleName;
    }

    internal sealed class CertificatePreExpiredNotifications : CertificateLifetimeStatusChangedNotifications
    {
        public CertificatePreExpiredNotifications(CertificateLifetimeNotifications notifications,
            ICertificateExpirationNotificationsCache cache, IDatabase database)
            : base(notifications, cache, database, "SigningCertificatePreExpiredMessage", "SigningCertificatePreExpiredTitle")
        {
        }
    }

    internal sealed class CertificateExpiredNotifications : CertificateLifetimeStatusChangedNotifications
    {
        public CertificateExpiredNotifications(CertificateLifetimeNotifications notifications,
            ICertificateExpirationNotificationsCache cache, IDatabase database)
            : base(notifications, cache, database, "SigningCertificateExpiredMessage", "SigningCertificateExpiredTitle")
        {
        }
    }

    internal sealed class CertificateExpirationNotificationsCache : ICertificateExpirationNotificationsCache
    {
        private readonly IMemoryCache _cache;

        public CertificateExpirationNotificationsCache(IMemoryCache cache)
        {
            _cache = cache;
        }

        /// <summary>
        /// Keys are tuples that start with the class name, which keeps these entries apart from the
        /// validation cache below. Entries get no expiration here, so they stay until the cache
        /// evicts them.
        /// </summary>
        public bool TryGetValue(string databaseName, string identityId, out bool areNotificationsInDatabase) =>
            _cache.TryGetValue((nameof(CertificateExpirationNotificationsCache), databaseName, identityId), out areNotificationsInDatabase);

        public void SetValue(string databaseName, string identityId, bool areNotificationsInDatabase) =>
            _cache.Set((nameof(CertificateExpirationNotificationsCache), databaseName, identityId), areNotificationsInDatabase);
    }

    internal sealed class CertificateLifetimeValidationCache : ICertificateLifetimeValidationCache
    {
        private readonly IMemoryCache _cache;

        public CertificateLifetimeValidationCache(IMemoryCache cache)
        {
            _cache = cache;
        }

        /// <summary>
        /// Only whether the entry exists matters, not its value.
        /// </summary>
        public bool Validated(string userId, string databaseName) =>
            _cache.TryGetValue((nameof(CertificateLifetimeValidationCache), userId, databaseName), out _);

        public bool SetValidated(string userId, string databaseName, TimeSpan absoluteExpirationRelativeToNow)
        {
            // The entry expires after the given time, and Validated is false again from then on;
            // the method always returns true.
            _cache.Set((nameof(CertificateLifetimeValidationCache), userId, databaseName), true, absoluteExpirationRelativeToNow);
            return true;
        }
    }
}
