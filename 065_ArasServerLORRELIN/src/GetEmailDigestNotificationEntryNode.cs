/*
 * Mediator request that returns an XmlElement, built from a message element and a single target
 * user.
 */
namespace Aras.Server.LORRELIN
{
    internal sealed record GetEmailDigestNotificationEntryNode(
        System.Xml.XmlElement MessageNd,
        TargetUser TargetUser) : Aras.Mediator.IAction<System.Xml.XmlElement>;
}
