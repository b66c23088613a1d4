/*
 * Immutable request record that carries an activity ID; its result is a tuple of three workflow
 * project strings plus a part number.
 */
using Aras.Mediator;

namespace Aras.Server.InBasket.GetAssignedTasksInternal
{
  internal sealed record GetWfProjAttributes(string ActID) : IAction<(string wfProj, string wfProjType, string wfProjId, string partNumber)>;
}
