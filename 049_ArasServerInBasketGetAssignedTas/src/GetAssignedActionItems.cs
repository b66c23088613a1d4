/*
 * Immutable request record that carries the view mode, a user ID and a response XmlDocument; its
 * result type is string.
 */
using System.Xml;

namespace Aras.Server.InBasket.GetAssignedTasksInternal
{
  internal sealed record GetAssignedActionItems(string InBasketViewMode, string UserID,
    XmlDocument ResponseDom) : Mediator.IAction<string>;
}
