/*
 * Mediator action with no result, carrying a message element, its target users and an Innovator
 * connection.
 */
namespace Aras.Server.LORRELIN
{
    internal sealed record CreateImmediateNotifications(
        System.Xml.XmlElement MessageNd,
        TargetUser[] TargetUsers,
        Aras.IOM.Innovator Innovator) : Aras.Mediator.IAction;
}
