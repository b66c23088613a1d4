/*
 * Mediator action with no result, holding a message element, an array of target users and an
 * Innovator connection.
 */
namespace Aras.Server.LORRELIN
{
    internal sealed record CreateInAppNotifications(
        System.Xml.XmlElement MessageNd,
        TargetUser[] TargetUsers,
        Aras.IOM.Innovator Innovator) : Aras.Mediator.IAction;
}
