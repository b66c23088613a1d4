/*
 * Payload that pairs a job ID with a login name.
 */
namespace Aras.Server.Jobs.ScheduledJobQueue.Models;

internal record JobMessage(
  string JobId,
  string LoginName
);
