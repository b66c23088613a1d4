/*
 * Runs the job queue consumers for the host's lifetime. On start it subscribes a set number of
 * consumers to the message bus, and each consumer turns its messages into job-execution requests
 * for the action processor. On stop it disposes those consumers. The consumer list is the state
 * shared between start and stop.
 */
using Aras.Mediator;
using Aras.Server.Jobs.Configuration;
using Aras.Server.Jobs.BackgroundService.MessageProcessor;
using Aras.Server.Jobs.ScheduledJobQueue;
using Aras.Server.Jobs.ScheduledJobQueue.Models;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Aras.Server.Jobs.BackgroundService;

internal class BackgroundJobService : Microsoft.Extensions.Hosting.BackgroundService
{
	private readonly IMessageBus<QueueMessage<JobMessage>, JobMessage> _messageBus;
	private readonly ILogger<BackgroundJobService> _logger;
	private readonly IActionProcessor _actionProcessor;
	private readonly IOptions<JobServiceOptions> _options;
	private readonly List<IConsumer> _consumers = [];

	public BackgroundJobService(
		IMessageBus<QueueMessage<JobMessage>, JobMessage> messageBus,
		ILogger<BackgroundJobService> logger,
		IActionProcessor actionProcessor,
		IOptions<JobServiceOptions> options)
	{
		_messageBus = messageBus;
		_logger = logger;
		_actionProcessor = actionProcessor;
		_options = options;
	}

	protected override Task ExecuteAsync(CancellationToken stoppingToken)
	{
		var consumingTasks = new List<Task>();
		// One consumer is made per allowed concurrent job. The options validator rejects values of
		// zero or less at startup, so at least one consumer is created.
		for (var i = 0; i < _options.Value.MaxConcurrentExecutingJobs; i++)
		{
			var consumer = _messageBus.Subscribe(ProcessQueueMessage);
			_consumers.Add(consumer);
			var consumingTask = consumer.StartConsumption(stoppingToken);
			consumingTasks.Add(consumingTask);
			_logger.LogInformation("Job background service started subscription to process executing jobs. Subscription index: {JobServiceSubscriptionIndex}.", i);
		}

		// The host treats this task as the service's run, and it completes only when every
		// consumer's task has completed.
		return Task.WhenAll(consumingTasks);
	}

	public override Task StopAsync(CancellationToken stoppingToken)
	{
		for (var i = 0; i < _consumers.Count; i++)
		{
			_logger.LogInformation("Started disposing of the subscription with index {JobSubscriptionIndex}.", i);
			_consumers[i].Dispose();
		}

		return base.StopAsync(stoppingToken);
	}

	private async Task ProcessQueueMessage(QueueMessage<JobMessage> message,
		CancellationToken cancellationToken)
	{
		await _actionProcessor.ProcessAsync(new ProcessJobExecutionQueueMessage(message), cancellationToken);
	}
}
