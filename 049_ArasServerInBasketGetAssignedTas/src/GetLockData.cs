/*
 * Defines a two-string record sent as an action whose result is a matching string pair.
 */
using Aras.Mediator;
using Aras.Server.Core;

#nullable enable

namespace Aras.Server.InBasket.GetAssignedTasksInternal
{
    internal sealed record GetLockData(string LockedById, string ArasUserId) : IAction<(string LockedById, string ArasUserId)>;
}
