/*
 * Picks the invalidation broker from the cache settings on every call. The HttpRuntime setting
 * builds a new DefaultCacheInvalidationBroker each time, while the message queue setting reuses
 * one broker per segment stored in _brokers. Any other setting throws InvalidOperationException.
 */
using System;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Core
{
    internal class CacheInvalidationBrokerFactory : ICacheInvalidationBrokerFactory
    {
        /// <summary>
        /// One slot per enum name, indexed by the segment's integer value, which relies on the enum
        /// values running from 0 to count minus 1.
        /// </summary>
        private readonly MessageQueueCacheInvalidationBroker[] _brokers = new MessageQueueCacheInvalidationBroker[Enum.GetNames(typeof(CacheSegmentType)).Length];

        private readonly IInnovatorServerConfig _config;
        private readonly IDatabase _database;
        private readonly IMessengerFactory _messengerFactory;
        private readonly ILogger<MessageQueueCacheInvalidationBroker> _rmqBrokerLogger;

        public CacheInvalidationBrokerFactory(IInnovatorServerConfig config, IDatabase database,
            IMessengerFactory messengerFactory, ILogger<MessageQueueCacheInvalidationBroker> rmqBrokerLogger)
        {
            _config = config;
            _database = database;
            _messengerFactory = messengerFactory;
            _rmqBrokerLogger = rmqBrokerLogger;
        }

        /// <inheritdoc />
        public ICacheInvalidationBroker GetOrCreate(CacheSegmentType cacheSegmentType, ICacheManager cacheManager)
        {
            ICacheInvalidationBroker broker;

            // Settings are read on each call, so the broker kind follows the current
            // configuration.
            var invalidationBrokerSettings = _config.GetCacheSettings();

            switch (invalidationBrokerSettings.InvalidationBrokerType)
            {
                case ConfigSections.CacheConfig.CacheInvalidationBrokerType.HttpRuntimeInvalidationBroker:
                    broker = new DefaultCacheInvalidationBroker(cacheManager, cacheSegmentType, _database);
                    break;
                case ConfigSections.CacheConfig.CacheInvalidationBrokerType.MessageQueueInvalidationBroker:
                    broker = GetOrCreateMessageQueueBroker(cacheSegmentType, cacheManager);
                    break;
                default:
                    throw new InvalidOperationException("Cache InvalidationBrokerType is out of supported values range, check configuration file");
            }
            return broker;
        }

        private MessageQueueCacheInvalidationBroker GetOrCreateMessageQueueBroker(CacheSegmentType cacheSegmentType, ICacheManager cacheManager)
        {
            // A broker is created only when its slot is empty; later calls return it even if a
            // different cacheManager is passed.
            MessageQueueCacheInvalidationBroker broker = _brokers[(int)cacheSegmentType];
            if (broker == null)
            {
                // The messenger is requested for this segment and database id before the broker
                // that wraps it is built.
                var messenger = _messengerFactory.CreateIfNotExists(cacheSegmentType, _database.Id);
                broker = new MessageQueueCacheInvalidationBroker(cacheManager, cacheSegmentType, messenger, _rmqBrokerLogger);

                _brokers[(int)cacheSegmentType] = broker;
            }
            return broker;
        }
    }
}
