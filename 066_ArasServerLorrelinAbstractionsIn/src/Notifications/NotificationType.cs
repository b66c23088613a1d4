/*
 * Flags for notification kinds, each a power of two, so 1|4 gives 5.
 */
namespace Aras.Server.Lorrelin.Abstractions.Internal.Notifications
{
    using System;

    [Flags]
    public enum NotificationType
    {
        InAppNotification = 1,

        ImmediateNotification = 2,

        DigestNotification = 4
    }
}
