/*
 * Creates and removes the expired-license notices for one identity through the notifications
 * manager. CreateNotifications builds two Message property sets that share the target, localized
 * text, title and expiration, and differ only in acknowledge mode, OK button and type, then stores
 * both. DeleteNotifications removes every Message for the target whose title equals the localized
 * expired-license title, so that lookup has to match the one used when creating.
 */
using Aras.I18NUtils;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System;
using System.Globalization;

namespace Aras.Server.Services;

internal class ExternalUserNotificationService : INotificationService
{
    /// <summary>
    /// Standard short date pattern, applied with the session locale's culture rather than the
    /// server's.
    /// </summary>
    private const string DateFormat = "d";
    private readonly INotificationsManager _notificationsManager;
    private readonly IErrorLookup _errorLookup;
    private readonly ISessionI18nContext _sessionI18nContext;


    public ExternalUserNotificationService(
        INotificationsManager notificationsManager,
        IErrorLookup errorLookup,
        ISessionI18nContext sessionI18NContext)
    {
        _notificationsManager = notificationsManager;
        _errorLookup = errorLookup;
        _sessionI18nContext = sessionI18NContext;
    }

    public void CreateNotifications(string targetIdentityId, DateTime expirationDate,
        string notificationMessageName = null,
        string notificationTitleName = null, bool isExpired = true)
    {
        // The first set is a Popup acknowledged once and closed with an OK button; the second is a
        // Standard notice with acknowledge mode Always and no button.
        var standardNotificationProperties = SetupNotificationProperties(
            targetIdentityId,
            expirationDate,
            NotificationAcknowledge.Once,
            showOkButton: true,
            NotificationType.Popup);

        var popupNotificationProperties = SetupNotificationProperties(
            targetIdentityId,
            expirationDate,
            NotificationAcknowledge.Always,
            showOkButton: false,
            NotificationType.Standard);

        _notificationsManager.CreateNotification(standardNotificationProperties);
        _notificationsManager.CreateNotification(popupNotificationProperties);
    }

    public void DeleteNotifications(string targetIdentityId, string notificationTitleName = null)
    {
        var expiredLicenseNotificationTitle = _errorLookup.Lookup("af_ExpiredLicenseNotificationTitle", "Aras.ExternalAuthentication");
        // Single quotes inside both values are doubled so they stay inside the quoted literals of
        // the where clause, e.g. ab'c becomes ab''c; a null value leaves an empty literal.
        var searchCriteria = $"target='{targetIdentityId?.Replace("'", "''")}' and title='{expiredLicenseNotificationTitle?.Replace("'", "''")}'";
        _notificationsManager.DeleteNotifications(searchCriteria);
    }

    private NotificationMessageProperties SetupNotificationProperties(
        string targetIdentityId,
        DateTime licenseExpirationDate,
        NotificationAcknowledge acknowledge,
        bool showOkButton,
        NotificationType type)
    {
        // The culture is built from the session locale on each call, and a locale name .NET does
        // not recognize makes the CultureInfo constructor throw.
        var locale = _sessionI18nContext.GetLocale();
        var licenseExpirationDateString = licenseExpirationDate.ToString(DateFormat, new CultureInfo(locale));
        // AddMonths clamps to the month's last day, so an expiry on the 31st followed by a 30-day
        // month ends this period on the 30th.
        var expiredExpirationDateString = licenseExpirationDate.AddMonths(1).ToString(DateFormat, new CultureInfo(locale));
        var expiredLicenseNotificationMessage = _errorLookup.Lookup("af_ExpiredLicenseNotificationMessage", licenseExpirationDateString, expiredExpirationDateString);
        var expiredLicenseNotificationTitle = _errorLookup.Lookup("af_ExpiredLicenseNotificationTitle", "Aras.ExternalAuthentication");
        // The notification itself expires at that same one-month mark and is passed to the Message
        // item as a string.
        var notificationExpirationDate = DateTimeConverter.ToLocalString(null, licenseExpirationDate.AddMonths(1));

        return new NotificationMessageProperties
        {
            Acknowledge = acknowledge,
            ExpirationDate = notificationExpirationDate,
            ShowOkButton = showOkButton,
            Priority = int.MaxValue,
            TargetId = targetIdentityId,
            Text = expiredLicenseNotificationMessage,
            Title = expiredLicenseNotificationTitle,
            Type = type
        };
    }
}
