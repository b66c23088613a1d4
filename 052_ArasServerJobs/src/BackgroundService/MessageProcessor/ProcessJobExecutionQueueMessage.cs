/*
 * Carries one queued JobMessage as an IAction request with no declared result type.
 */
using Aras.Mediator;
using Aras.Server.Jobs.ScheduledJobQueue.Models;

namespace Aras.Server.Jobs.BackgroundService.MessageProcessor;

internal sealed record ProcessJobExecutionQueueMessage(QueueMessage<JobMessage> Message) : IAction;
