/*
 * Builds RabbitMQ ConnectionFactory objects from the RabbitMQ section of the cache settings, which
 * is read once in the constructor. Every call validates that section first and builds no factory
 * when it is invalid. A valid call sets host, port, credentials, virtual host and automatic
 * recovery, and sets SSL only when it is enabled.
 */
using Microsoft.Extensions.Logging;
using RabbitMQ.Client;
using System;
using System.Globalization;

namespace Aras.Server.Core.RabbitMQBroker
{
    internal class RabbitMQConnectionFactoryProvider : IRabbitMQConnectionFactoryProvider
    {
        private readonly RabbitMQConfig _messageQueueConfig;
        private readonly ILogger<RabbitMQConnectionFactoryProvider> _logger;

        public RabbitMQConnectionFactoryProvider(IInnovatorServerConfig config,
            ILogger<RabbitMQConnectionFactoryProvider> logger
        )
        {
            _messageQueueConfig = config.GetCacheSettings().RabbitConfig;
            _logger = logger;
        }

        public ConnectionFactory GetConnectionFactory(string connectionSuffix)
        {
            ValidateConfiguration();

            var factory = new ConnectionFactory()
            {
                HostName = _messageQueueConfig.RabbitServiceHost,
                Port = int.Parse(_messageQueueConfig.HostPort, CultureInfo.InvariantCulture),
                UserName = _messageQueueConfig.RabbitUser,
                Password = _messageQueueConfig.RabbitPassword,
                AutomaticRecoveryEnabled = true,
                NetworkRecoveryInterval = TimeSpan.FromSeconds(1),
                ClientProvidedName = Environment.MachineName + "-" + connectionSuffix + "-InnovatorServer",
                VirtualHost = _messageQueueConfig.RabbitVirtualHost,
            };
            if (_messageQueueConfig.RabbitSslEnabled)
            {
                factory.Ssl = new SslOption
                {
                    Enabled = true,
                    CertPath = _messageQueueConfig.RabbitSslCertPath,
                    ServerName = _messageQueueConfig.RabbitSslServerName,
                    CertPassphrase = _messageQueueConfig.RabbitSslCertPassphrase,
                };
            }

            return factory;
        }

        private void ValidateConfiguration()
        {
            var hasValidPort = _messageQueueConfig.HasValidPort();
            var hasRequiredParameters = _messageQueueConfig.HasRequiredParameters();

            // Each failed check is logged on its own before the single exception below, so the log
            // shows every problem at once.
            if (!hasValidPort)
            {
                _logger.LogError("Rabbit Port format invalid or Port out of valid TCP range");
            }

            if (!hasRequiredParameters)
            {
                _logger.LogError("RabbitServiceHost, RabbitUser, RabbitPassword, RabbitExchange, and RabbitHostPort must be specified! " +
                                 "If SSL is enabled, RabbitSslServerName must also be specified.");
            }

            if (!hasValidPort || !hasRequiredParameters)
            {
                // The exception text only points to the configuration; the specific cause is in
                // the log entries above.
                throw new InvalidOperationException(
                    "Cache InvalidationBrokerType is not configured correctly, check configuration file"
                );
            }

        }
    }
}
