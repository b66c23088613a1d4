#nullable enable
using Aras.Server.Core.Configuration;
using Microsoft.Extensions.Logging;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace Aras.Server.Core.RabbitMQBroker
{
    /// <summary>
    /// Hands out a configured ConnectionFactory; connectionSuffix tells apart connections built
    /// from the same settings.
    /// </summary>
    internal interface IRabbitMQConnectionFactoryProvider
    {
        ConnectionFactory GetConnectionFactory(string connectionSuffix);
    }

    /// <summary>
    /// Provides RabbitMQ connections for message producing and consuming.
    /// </summary>
    internal interface ICacheInvalidationConnectionFactory
    {
        /// <summary>
        /// Creates a new RabbitMQ connection for message producing if not already created.
        /// </summary>
        /// <returns>A RabbitMQ connection for producing messages.</returns>
        IConnection CreateProducerConnectionIfNotExists();

        /// <summary>
        /// Creates a new RabbitMQ connection for message consuming if not already created.
        /// </summary>
        /// <returns>A RabbitMQ connection for consuming messages.</returns>
        IConnection CreateConsumerConnectionIfNotExists();
    }
}
