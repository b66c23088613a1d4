/*
 * Action record asking for the scheduled-job row with the given id to be deleted.
 */
using Aras.Mediator;

namespace Aras.Server.Jobs.ScheduleTable;

internal sealed record DeleteRowFromScheduledJobsTable(string ScheduledJobId) : IAction;
