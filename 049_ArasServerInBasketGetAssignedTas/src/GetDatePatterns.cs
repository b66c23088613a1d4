/*
 * Mediator action carrying one string; its handler returns three strings as a tuple.
 */
using Aras.Mediator;

namespace Aras.Server.InBasket.GetAssignedTasksInternal;

internal sealed record GetDatePatterns(string ProjectTasks) : IAction<(string, string, string)>;
