/*
 * Queue job record with id, user, parameter string and optional status.
 */
namespace Aras.Server.Jobs.ScheduledJobQueue.Models;

internal record JobItem(string Id, string UserId, string Parameters, string? Status = null);
