/*
 * Publishes queue messages either synchronously or asynchronously, and subscribes handlers,
 * returning an IConsumer for each. One Subscribe overload's handler also receives the subscription
 * as an IDisposable, while the other gets only the message and token.
 */
using Aras.Server.Jobs.ScheduledJobQueue.Models;

namespace Aras.Server.Jobs.ScheduledJobQueue;

internal delegate Task MessageHandler<TMessage, TPayload>(TMessage message, IDisposable subscription,
	CancellationToken cancellationToken) where TMessage : QueueMessage<TPayload>;

internal interface IMessageBus<TMessage, TPayload>
	where TMessage : QueueMessage<TPayload>
{
	void Publish(TMessage message);
	Task PublishAsync(TMessage message, CancellationToken cancellationToken = default);

	IConsumer Subscribe(MessageHandler<TMessage, TPayload> action);
	IConsumer Subscribe(Func<TMessage, CancellationToken, Task> action);
}
