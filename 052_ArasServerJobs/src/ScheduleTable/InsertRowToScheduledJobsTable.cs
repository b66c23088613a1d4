/*
 * Action record carrying one job id with its day and time values to store.
 */
using Aras.Mediator;

namespace Aras.Server.Jobs.ScheduleTable;

internal sealed record InsertRowToScheduledJobsTable(string JobId, int ExecuteOnDay, int ExecuteOnTime): IAction;
