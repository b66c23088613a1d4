/*
 * Field values for one Message item that NotificationsManager turns into AML; the template flag
 * and OK label default to true and Ok, the rest start at their type defaults.
 */
namespace Aras.Server.Services;

internal class NotificationMessageProperties
{
    internal NotificationAcknowledge Acknowledge { get; set; }
    internal bool IsStandardTemplate { get; set; } = true;
    internal string ExpirationDate { get; set; }
    internal string OkButtonLabel { get; set; } = @"Ok";
    internal int Priority { get; set; }
    internal bool ShowOkButton { get; set; }
    internal string Text { get; set; }
    internal string Title { get; set; }
    internal NotificationType Type { get; set; }
    internal string TargetId { get; set; }
}
