/*
 * Publishes and receives text messages through a RabbitMQ fanout exchange, so every process bound
 * to it gets each message. Send publishes on the producer connection with a per-process sender
 * header and trace context. Listen loops on the consumer connection: it declares a per-process
 * queue, attaches a consumer, then blocks until the consumer is unregistered or StopListening
 * signals the shared close event. Both go through InvokeRmqOperation, which retries on a fresh
 * channel per attempt and logs final failures.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Aras.Server.Core.Configuration;
using Aras.Veracode;
using Microsoft.Extensions.Logging;
using OpenTelemetry.Context.Propagation;
using Polly;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace Aras.Server.Core.RabbitMQBroker
{
    /// <summary>
    /// Incoming messages that carry this process's own sender id are acknowledged but not passed to
    /// the callback, so a process does not react to its own sends.
    /// </summary>
    internal class RabbitMQMessenger : BaseMessenger
    {
        private const string ExchangeType = "fanout";
        private const int MaxQueueLength = 255;
        /// <summary>
        /// Static, so every messenger in the process shares one suffix, and a restarted process
        /// gets a new queue name.
        /// </summary>
        private static readonly Guid QueueNameSuffix = Guid.NewGuid();
        private readonly ILogger<RabbitMQMessenger> _logger;
        private readonly string _exchangeName;
        private readonly Policy _writeRetryPolicy;
        private readonly Policy _readRetryPolicy;
        private readonly IConnection _rabbitMQProducerConnection;
        private readonly IConnection _rabbitMQConsumerConnection;

        private static readonly ActivitySource ActivitySource = new ActivitySource(typeof(RabbitMQMessenger).FullName,"");
        /// <summary>
        /// Process-wide sender id, written to the MessageSender header on publish and compared in
        /// IsMyOwnMessage.
        /// </summary>
        private static readonly string MessageSender = Guid.NewGuid().ToString();

        /// <summary>
        /// Replaced on each pass of the Listen loop. Consumer cancellation or StopListening sets it
        /// to release the blocked listener thread.
        /// </summary>
        private ManualResetEvent? _closeEvent;
        /// <summary>
        /// Only StopListening clears it. Listen checks it before each pass and again before
        /// blocking.
        /// </summary>
        private bool _needToListen;

        public RabbitMQMessenger(
            string exchangeName,
            ILogger<RabbitMQMessenger> logger,
            IConnection rabbitMQProducerConnection,
            IConnection rabbitMQConsumerConnection,
            RabbitMQConfig config)
        {
            _exchangeName = exchangeName;
            _logger = logger;
            _rabbitMQProducerConnection = rabbitMQProducerConnection;
            _rabbitMQConsumerConnection = rabbitMQConsumerConnection;
            _needToListen = true;

            // An empty setting gives 5 retries, and a non-numeric value makes int.Parse throw
            // here. With 5, a failing operation runs 6 times with 1 second between attempts before
            // giving up.
            var retryCount = string.IsNullOrEmpty(config.RabbitOperationRetryCount) ? 5 : int.Parse(config.RabbitOperationRetryCount, CultureInfo.InvariantCulture);

            _writeRetryPolicy = Policy
                .Handle<Exception>()
                .WaitAndRetry(retryCount,
                    retryAttempt => TimeSpan.FromSeconds(1),
                    (ex, duration) =>
                    {
                        _logger.LogError(ex, "An error occurred while trying to send RabbitMQ message, retrying...");
                    }
                );

            _readRetryPolicy = Policy
                .Handle<Exception>()
                .WaitAndRetry(retryCount,
                    retryAttempt => TimeSpan.FromSeconds(1),
                    (ex, duration) =>
                    {
                        _logger.LogError(ex, "An error occurred while trying to receive RabbitMQ message, retrying...");
                    }
                );
        }

        public override void Send(string message)
        {
            using (var activity = ActivitySource.StartActivity(_exchangeName + " send", ActivityKind.Producer))
            {
                RabbitMQTelemetryHelper.SetActivityTags(activity, message);

                InvokeRmqOperation(_rabbitMQProducerConnection, (channel) =>
                {
                    // The exchange is declared on every send, durable and auto-deleted, so
                    // publishing works before any listener has declared it.
                    channel.ExchangeDeclareAsync(_exchangeName, ExchangeType, true, true).GetAwaiter().GetResult();

                    var body = Encoding.UTF8.GetBytes(message);
                    var props = new BasicProperties();
                    props.DeliveryMode = DeliveryModes.Persistent; // persistent messages
                    props.Headers = new Dictionary<string, object?> { { "MessageSender", MessageSender } };

                    if (activity != null)
                    {
                        RabbitMQTelemetryHelper.StoreContextToMessageProps(activity.Context, props);
                    }

                    channel.BasicPublishAsync(_exchangeName, string.Empty, false, props, body).AsTask().GetAwaiter().GetResult();
                    _logger.LogInformation("Test Message sent: [" + VeracodeHelper.SanitizeString(message) + "]");
                }, _writeRetryPolicy, new CreateChannelOptions(publisherConfirmationsEnabled: true, publisherConfirmationTrackingEnabled: false));
            }
        }

        protected override void Listen(Action<string> callback, Action listeningRecoveredAction)
        {
            while (_needToListen)
            {
                _closeEvent = new ManualResetEvent(false);

                InvokeRmqOperation(_rabbitMQConsumerConnection, (channel) =>
                {
                    channel.ExchangeDeclareAsync(_exchangeName, ExchangeType, true, true).GetAwaiter().GetResult();

                    // The per-process suffix and machine name give each process its own queue, so
                    // each one receives its own copy of every fanout message.
                    var queueName = $"queue-{_exchangeName}-{QueueNameSuffix}-{Environment.MachineName}";
                    queueName = queueName.Substring(0, Math.Min(queueName.Length, MaxQueueLength));
                    // An x-expires of 120000 ms lets the broker delete this non-durable queue
                    // after two minutes unused, so queues of stopped processes do not pile up.
                    var queueArgs = new Dictionary<string, object?> { { "x-expires", 120000 }, };
                    var queue = channel.QueueDeclareAsync(
                        queueName,
                        durable:false,
                        exclusive:false,
                        autoDelete:false,
                        arguments: queueArgs).GetAwaiter().GetResult();
                    channel.QueueBindAsync(queue.QueueName, _exchangeName, string.Empty).GetAwaiter().GetResult();

                    var consumer = new AsyncEventingBasicConsumer(channel);
                    // Messages are acked manually, after the callback has run. If ReceiveMessage
                    // rethrows, the ack line is not reached.
                    consumer.ReceivedAsync += async (model, ea) =>
                    {
                        if (!IsMyOwnMessage(ea.BasicProperties))
                        {
                            ReceiveMessage(ea, callback, queueName);
                        }
                        await channel.BasicAckAsync(ea.DeliveryTag, multiple: false);
                    };

                    channel.BasicConsumeAsync(queue.QueueName, false, consumer).GetAwaiter().GetResult();

                    // store local variable to prevent spurious ObjectDisposedException
                    var closeEvent = _closeEvent;

                    // Fires when the consumer is unregistered. Waking the waiting thread ends this
                    // pass, so the loop can declare the queue and consume again while
                    // _needToListen holds.
                    consumer.UnregisteredAsync += (o, args) =>
                    {
                        ProcessConsumerCancelledEvent(closeEvent);
                        return Task.CompletedTask;
                    };

                    // this possible under concurrent execution of .Listen(), StopListening() and .Send()
                    if (!_needToListen)
                    {
                        return;
                    }

                    // Blocking here keeps the channel alive, and with it the consumer;
                    // InvokeRmqOperation disposes the channel as soon as this delegate returns.
                    _closeEvent.WaitOne();
                    _closeEvent.Reset();
                    _closeEvent.Dispose();
                    InvokeListenerRecoveredAction(listeningRecoveredAction);
                }, _readRetryPolicy);
            }
        }

        protected override void StopListening()
        {
            // The flag is cleared before the event is signalled, so the woken listener sees false
            // and leaves the loop instead of starting another pass.
            _needToListen = false;
            _closeEvent?.Set();
        }

        private void ProcessConsumerCancelledEvent(EventWaitHandle waitHandle)
        {
            _logger.LogWarning("RabbitMQ connection interrupted, consumer cancelled, initiating consumer recovery...");

            try
            {
                waitHandle.Set();
                _logger.LogWarning("WaitHandle event was set successfully");
            }
            catch (Exception e)
            {
                // Set can throw if the event was already disposed after its wait ended. This is
                // logged and ignored, so the consumer's event handler does not fail.
                _logger.LogWarning(e, "Failed to set waitHandle while processing consumer cancellation event, it is possible that it was completed by another thread.");
            }
        }

        /// <summary>
        /// Exceptions from the recovery action are logged and swallowed so they cannot escape the
        /// listen loop.
        /// </summary>
        private void InvokeListenerRecoveredAction(Action listeningRecoveredAction)
        {
            try
            {
                listeningRecoveredAction();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to perform listening recovered action");
            }
        }

        private void ReceiveMessage(BasicDeliverEventArgs ea, Action<string> callback, string queueName)
        {
            // The parent context comes from the trace headers that the sender wrote via
            // StoreContextToMessageProps, which links the receive activity to the send trace.
            var propagatedContext = RabbitMQTelemetryHelper.LoadContextFromHeaders(ea.BasicProperties);

            var message = Encoding.UTF8.GetString(ea.Body.Span);

            using var activity = ActivitySource.StartActivity(queueName + " receive", ActivityKind.Consumer, propagatedContext.ActivityContext);

            try
            {
                RabbitMQTelemetryHelper.SetActivityTags(activity, message);

                _logger.LogInformation("RabbitMQ message received: " + message);
                callback(message);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "RabbitMQ message processing failed");
                throw;
            }
        }

        /// <summary>
        /// Each attempt creates and disposes its own channel, so a broken channel is never reused.
        /// Exceptions left after all retries are logged, not rethrown: Send returns normally, and
        /// the Listen loop goes on to its next pass.
        /// </summary>
        private void InvokeRmqOperation(IConnection rabbitMQConnection, Action<IChannel> operation, Policy policy, CreateChannelOptions? channelOptions = null)
        {
            try
            {
                policy.Execute(() =>
                {
                    using var channel = rabbitMQConnection.CreateChannelAsync(channelOptions).GetAwaiter().GetResult();
                    operation(channel);
                });
            }
            catch(Exception exc)
            {
                _logger.UnhandledException(exc, "RabbitMQ operation Exception");
            }
        }

        /// <summary>
        /// String headers arrive from the broker as byte arrays, hence the cast and the UTF-8
        /// decoding. Missing headers count as another sender's message.
        /// </summary>
        private static bool IsMyOwnMessage(IReadOnlyBasicProperties properties)
        {
            var headers = properties.Headers;
            return headers != null
                && headers.TryGetValue("MessageSender", out var sender)
                && MessageSender.Equals(Encoding.UTF8.GetString((byte[])sender), StringComparison.Ordinal);
        }
    }
}
