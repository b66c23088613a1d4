/*
 * Starts consuming under a token; BackgroundJobService disposes it on stop.
 */
namespace Aras.Server.Jobs.ScheduledJobQueue;

internal interface IConsumer : IDisposable
{
	Task StartConsumption(CancellationToken cancellationToken = default);
}
