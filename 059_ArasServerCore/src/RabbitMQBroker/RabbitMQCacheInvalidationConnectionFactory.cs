/*
 * Hands out two long-lived RabbitMQ connections, one for publishing and one for consuming cache
 * invalidation messages. Each is created on first request and reused afterwards. Each connection
 * belongs to its own nested provider, which builds it with a "producer" or "consumer" suffix that
 * ends up in the client name. Disposing the factory closes the producer connection first, then the
 * consumer one.
 */
using System;
using System.Threading;
using RabbitMQ.Client;
using RabbitMQ.Client.Exceptions;

namespace Aras.Server.Core.RabbitMQBroker
{
    internal class RabbitMQCacheInvalidationConnectionFactory : ICacheInvalidationConnectionFactory, IDisposable
    {
        private readonly RabbitMQConnectionProvider _consumerConnectionProvider;
        private readonly RabbitMQConnectionProvider _producerConnectionProvider;

        public RabbitMQCacheInvalidationConnectionFactory(IRabbitMQConnectionFactoryProvider connectionFactoryProvider)
        {
            _consumerConnectionProvider = new RabbitMQConnectionProvider(
                connectionFactoryProvider,
                "consumer"
            );
            
            _producerConnectionProvider = new RabbitMQConnectionProvider(
                connectionFactoryProvider,
                "producer"
            );
        }
        
        public IConnection CreateProducerConnectionIfNotExists()
        {
            // Use one connection only for all publications.
            // Since producers do not need to restart connections like consumers do,
            // and multiple channels can push to the same connection without Race conditions,
            // there is no need for pools.
            return _producerConnectionProvider.CreateConnectionIfNotExists(); 
        }

        public IConnection CreateConsumerConnectionIfNotExists()
        {
            return _consumerConnectionProvider.CreateConnectionIfNotExists();
        }

        public void Dispose()
        {
            _producerConnectionProvider.Dispose();
            _consumerConnectionProvider.Dispose();
        }

        private sealed class RabbitMQConnectionProvider : IDisposable
        {
            /// <summary>
            /// Makes sure only one caller builds the connection. Waiting is capped by
            /// ConnectionMutexTimeout, which is 300000 ms, or five minutes.
            /// </summary>
            private readonly Mutex _connectionMutex = new Mutex();
            private const int ConnectionMutexTimeout = 300000;
            private readonly IRabbitMQConnectionFactoryProvider _connectionFactoryProvider;
            private readonly string _connectionSuffix;
            private IConnection _connection;
            
            internal RabbitMQConnectionProvider(IRabbitMQConnectionFactoryProvider connectionFactoryProvider, string connectionSuffix)
            {
                _connectionFactoryProvider = connectionFactoryProvider;
                _connectionSuffix = connectionSuffix;
            }
            
            internal IConnection CreateConnectionIfNotExists()
            {
                // Fast path without the mutex: once a connection exists, it is returned directly.
                var retrievedConnection = _connection;
                if (retrievedConnection != null)
                {
                    return retrievedConnection;
                }

                var isMutexAcquired  = _connectionMutex.WaitOne(ConnectionMutexTimeout);

                // A caller that waits longer than five minutes, for example behind a connect to an
                // unreachable host, gets a ConnectFailureException wrapping a TimeoutException.
                if (!isMutexAcquired)
                {
                    throw new ConnectFailureException(
                        "Failed to acquire lock on connection, connecting to RabbitMQ took too long!",
                        new TimeoutException()
                    );
                }

                try
                {
                    // Checked again under the mutex, so callers that queued behind the first
                    // creator reuse its connection instead of opening another.
                    if (_connection is null)
                    {
                        var factory = _connectionFactoryProvider.GetConnectionFactory(_connectionSuffix);
                        // Blocks on the async connect, which also keeps the mutex acquire and
                        // release on the same thread, as a Mutex requires.
                        _connection = factory.CreateConnectionAsync().GetAwaiter().GetResult();
                    }
                }
                finally
                {
                    // Released in finally, so a failed connect still lets the next caller try
                    // again.
                    _connectionMutex.ReleaseMutex();
                }

                return _connection;
            }

            public void Dispose()
            {
                _connection?.Dispose();
                _connectionMutex.Dispose();
            }
        }
    }
}
