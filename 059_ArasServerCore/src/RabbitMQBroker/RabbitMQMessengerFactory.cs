/*
 * Creates one RabbitMQ messenger per cache segment type and database name and reuses it on later
 * calls, closing the created ones on Dispose. Each messenger gets an exchange named from the
 * configured prefix, segment type and database, plus producer and consumer connections from the
 * connection factory.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Aras.Server.Core.Configuration;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Core.RabbitMQBroker
{
    internal class RabbitMQMessengerFactory : IMessengerFactory, IDisposable
    {
        private readonly RabbitMQConfig _rabbitMQConfig;
        private readonly ICacheInvalidationConnectionFactory _rmqConnectionFactory;
        private readonly ILogger<RabbitMQMessenger> _rmqMessengerLogger;
        private readonly ConcurrentDictionary<string, Lazy<RabbitMQMessenger>> _messengers = new();

        public RabbitMQMessengerFactory(IInnovatorServerConfigProvider configProvider, ICacheInvalidationConnectionFactory rmqConnectionFactory, ILogger<RabbitMQMessenger> rmqMessengerLogger)
        { 
            _rabbitMQConfig = configProvider.GetConfig().GetCacheSettings().RabbitConfig;
            _rmqConnectionFactory = rmqConnectionFactory;
            _rmqMessengerLogger = rmqMessengerLogger;
        }
        public IMessenger CreateIfNotExists(CacheSegmentType cacheSegmentType, string databaseName)
        {
            var key = $"{cacheSegmentType}_{databaseName}";
            // Under contention GetOrAdd may run this delegate more than once, but only one Lazy is
            // stored, and ExecutionAndPublication runs its constructor once. Example: segment S
            // and database D give key S_D and exchange prefix-S-D.
            var messengerLazy = _messengers.GetOrAdd(key, _ =>
            {
                var exchangeName = $"{_rabbitMQConfig.RabbitExchange}-{cacheSegmentType}-{databaseName}";

                var producerConnection = _rmqConnectionFactory.CreateProducerConnectionIfNotExists();
                var consumerConnection = _rmqConnectionFactory.CreateConsumerConnectionIfNotExists();

                var rmqMessengerLazy = new Lazy<RabbitMQMessenger>(() => new RabbitMQMessenger(
                    exchangeName,
                    _rmqMessengerLogger,
                    producerConnection,
                    consumerConnection,
                    _rabbitMQConfig), LazyThreadSafetyMode.ExecutionAndPublication);

                return rmqMessengerLazy;
            });

            try
            {
                // A Lazy in this mode caches a constructor exception. The catch therefore removes
                // the entry, only if it still holds this same Lazy, so a later call can try again.
                return messengerLazy.Value;
            }
            catch
            {
                ((ICollection<KeyValuePair<string, Lazy<RabbitMQMessenger>>>)_messengers).Remove(
                    new KeyValuePair<string, Lazy<RabbitMQMessenger>>(key, messengerLazy));
                throw;
            }
        }

        public void Dispose()
        {
            foreach (var lazyMessenger in _messengers.Values)
            {
                // Only created messengers are closed, because reading Value here would construct
                // one.
                if (lazyMessenger.IsValueCreated)
                {
                    lazyMessenger.Value.Close();
                }
            }
        }
    }
}
