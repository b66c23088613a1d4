/*
 * Query action that yields a ScheduledJobDbModel, or null when none is found.
 */
using Aras.Mediator;
using Aras.Server.Jobs.InternalMethods.Models;

namespace Aras.Server.Jobs.ScheduleTable;

internal sealed record GetScheduledJobFromTable(string JobId) : IAction<ScheduledJobDbModel?>;
