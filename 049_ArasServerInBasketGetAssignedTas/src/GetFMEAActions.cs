/*
 * Immutable request record that carries a user ID and the view mode; its result type is
 * Aras.IOM.Item.
 */
namespace Aras.Server.InBasket.GetAssignedTasksInternal
{
  internal sealed record GetFMEAActions(string UserID,
    string InBasketViewMode) : Mediator.IAction<Aras.IOM.Item>;
}
