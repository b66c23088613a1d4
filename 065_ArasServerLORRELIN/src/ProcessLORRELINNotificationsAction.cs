/*
 * Mediator action with no result that wraps one incoming XML document.
 */
namespace Aras.Server.LORRELIN
{
    internal sealed record ProcessLORRELINNotificationsAction(
        System.Xml.XmlDocument InDom) : Aras.Mediator.IAction;
}
