/*
 * Immutable request record that carries one part ID; its result type is string.
 */
using Aras.Mediator;

namespace Aras.Server.InBasket.GetAssignedTasksInternal
{
  internal sealed record GetPartItemNumber(string PartID) : IAction<string>;
}
