using Aras.IOM.ServerExtensions.Authentication;

namespace Aras.Vault.Server
{
    /// <summary>
    /// Events the vault reports to the Innovator server: files read on demand, files changed.
    /// </summary>
    internal enum NotificationEventType
    {
        OnDemand,
        OnChange
    }

    internal static class NotificationEventHelper
    {
        internal static string EventName(NotificationEventType eventType) => eventType.ToString();
    }

    internal interface IVaultServerEventManager
    {
        Task SendInitiatingEvent(IRequestSender requestSender, Uri innovatorServerUrl, IReadOnlyCollection<string> ids, NotificationEventType notificationType);
    }
}
