/*
 * Creates a notification from its properties and deletes notifications that match search criteria;
 * the enums name the acknowledgement modes and display types.
 */
using Aras.Net;

namespace Aras.Server.Services
{
    internal interface INotificationsManager
    {
        void CreateNotification(NotificationMessageProperties properties);

        void DeleteNotifications(string searchCriteria);
    }

    internal enum NotificationAcknowledge
    {
        Once = 0,
        Always = 1,
    }

    internal enum NotificationType
    {
        Popup = 0,
        Standard = 1,
    }
}
