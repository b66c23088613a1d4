/*
 * An in-process publish/subscribe queue built on one unbounded channel. Publishers write with
 * PublishAsync or Publish. Each Subscribe call creates a Consumer that reads from the same channel
 * reader, so when several consumers are running, each message goes to just one of them. A consumer
 * does nothing until StartConsumption is called; it then handles messages one at a time on a
 * background task until its Dispose cancels it. Handler exceptions are logged and do not stop the
 * loop.
 */
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Aras.Server.Jobs.ScheduledJobQueue.Models;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Jobs.ScheduledJobQueue
{
    internal class MessageBus<TMessage, TPayload> : IMessageBus<TMessage, TPayload>
        where TMessage : QueueMessage<TPayload>
    {
        private readonly ILogger<MessageBus<TMessage, TPayload>> _logger;
        /// <summary>
        /// Because the channel is unbounded, writes never wait for space, and the queue grows with
        /// every unread message.
        /// </summary>
        private readonly Channel<TMessage> _сhannel = Channel.CreateUnbounded<TMessage>();

        public MessageBus(ILogger<MessageBus<TMessage, TPayload>> logger)
        {
            _logger = logger;
            _logger.LogInformation("Message bus is started.");
        }

        /// <inheritdoc/>
        public async Task PublishAsync(TMessage message, CancellationToken cancellationToken = default)
        {
            try
            {
                _logger.LogInformation("Publisher is starting writing a message. MessageId:{MessageId}", message.Id);
                // A canceled write is logged and swallowed, so the returned task completes
                // normally even when the message was not written.
                await _сhannel.Writer.WriteAsync(message, cancellationToken);
                _logger.LogInformation("Message has been successfully published. MessageId:{MessageId}", message.Id);
            }
            catch (OperationCanceledException e)
            {
                _logger.LogWarning(e, "Publish operation canceled. MessageId:{MessageId}", message.Id);
            }
        }

        public void Publish(TMessage message)
        {
            _logger.LogInformation("Publisher is starting writing a message synchronously. MessageId:{MessageId}", message.Id);
            // TryWrite on an unbounded channel succeeds unless the writer has been completed.
            _сhannel.Writer.TryWrite(message);
            _logger.LogInformation("Message has been successfully published synchronously. MessageId:{MessageId}", message.Id);
        }

        /// <inheritdoc/>
        public IConsumer Subscribe(Func<TMessage, CancellationToken, Task> action)
        {
            // Adapts a two-argument callback to MessageHandler by ignoring the consumer argument
            // that the listener passes in.
            return Subscribe((message, _, token) => action.Invoke(message, token));
        }

        /// <inheritdoc/>
        public IConsumer Subscribe(MessageHandler<TMessage, TPayload> action)
        {
            return new Consumer(action, _сhannel.Reader, _logger);
        }

        private class Consumer : IConsumer
        {
            private readonly MessageHandler<TMessage, TPayload> _action;
            private readonly ChannelReader<TMessage> _channelReader;
            private readonly ILogger _logger;
            /// <summary>
            /// This is the consumer's own cancellation source, separate from the token given to
            /// StartConsumption. Dispose cancels it to stop listening.
            /// </summary>
            private readonly CancellationTokenSource _cancellationTokenSource;

            internal Consumer(MessageHandler<TMessage, TPayload> action, ChannelReader<TMessage> channelReader, ILogger logger)
            {
                _action = action;
                _channelReader = channelReader;
                _logger = logger;
                _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(new CancellationToken());
            }

            public Task StartConsumption(CancellationToken cancellationToken)
            {
                // A consumer whose source is already cancelled returns a completed task instead of
                // starting a new listener.
                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    return Task.CompletedTask;
                }

                // The caller's token only keeps Task.Run from starting the work. The loop itself
                // watches the consumer's own token, so stopping a running listener takes Dispose.
                Task listener = Task.Run(() => ListenForMessages(_cancellationTokenSource.Token), cancellationToken);
                _logger.LogInformation("Consumer started listening for messages.TaskId:{TaskId}.", listener.Id);
                return listener;
            }

            private async Task ListenForMessages(CancellationToken cancellationToken)
            {
                try
                {
                    // WaitToReadAsync returns false once the channel is completed and empty, which
                    // ends the loop. TryRead can still fail when another consumer took the message
                    // first, and the loop then simply waits again.
                    while (await _channelReader.WaitToReadAsync(cancellationToken))
                    {
                        if (_channelReader.TryRead(out TMessage? message))
                        {
                            _logger.LogInformation("Queue message received. MessageId:{MessageId}", message.Id);

                            try
                            {
                                // Messages are awaited one at a time, so a slow handler delays the
                                // next message for this consumer. The handler receives this
                                // consumer as its second argument.
                                await _action.Invoke(message, this, cancellationToken);

                                _logger.LogInformation("Queue message successfully processed. MessageId:{MessageId}.", message.Id);
                            }
                            catch (Exception e)
                            {
                                _logger.LogWarning(e, "Queue message processing failed. Exception is thrown while executing action. MessageId:{MessageId}", message.Id);
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Reached when cancellation hits while WaitToReadAsync is waiting. An
                    // OperationCanceledException thrown by the handler is caught by the inner
                    // catch instead, and the next WaitToReadAsync call then ends the loop.
                    _logger.LogWarning("Consumer failed to process message. Operation canceled.");
                }
            }

            /// <inheritdoc/>
            public void Dispose()
            {
                // Cancel comes before Dispose so that a waiting listener sees the cancellation and
                // exits.
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
            }
        }
    }
}
