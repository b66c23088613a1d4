/*
 * Creates notifications for a target identity tied to an event date, with optional message and
 * title names and an expiry flag, and deletes them by identity and optional title name.
 */
using Aras.Server.Core;
using System;

namespace Aras.Server.Services
{
    internal interface INotificationService
    {
        void CreateNotifications(
            string targetIdentityId,
            DateTime eventDate,
            string notificationMessageName = null,
            string notificationTitleName = null,
            bool shouldExpire = true
            );

        void DeleteNotifications(string targetIdentityId, string notificationTitleName = null);
    }
}
