/*
 * Envelope that wraps any payload with a message ID, database name and server URL.
 */
namespace Aras.Server.Jobs.ScheduledJobQueue.Models;

internal record QueueMessage<TPayload>(
  Guid Id,
  string DatabaseName,
  string InnovatorServerUrl,
  TPayload PayloadItem
);
