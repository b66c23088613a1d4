using System.Globalization;

namespace Aras.Server.Core
{
    /// <summary>The RabbitMQ broker the cache invalidations travel through.</summary>
    public class RabbitMQConfig
    {
        public string RabbitServiceHost { get; set; }
        public string HostPort { get; set; }
        public string RabbitUser { get; set; }
        public string RabbitPassword { get; set; }
        public string RabbitVirtualHost { get; set; } = "/";
        public string RabbitExchange { get; set; }
        /// <summary>Retries of a failed send or receive; empty means the default.</summary>
        public string RabbitOperationRetryCount { get; set; }
        public bool RabbitSslEnabled { get; set; }
        public string RabbitSslCertPath { get; set; }
        public string RabbitSslServerName { get; set; }
        public string RabbitSslCertPassphrase { get; set; }

        /// <summary>The port is a number in the TCP range 1-65535.</summary>
        public bool HasValidPort() =>
            int.TryParse(HostPort, NumberStyles.None, CultureInfo.InvariantCulture, out var port) && port > 0 && port <= 65535;

        /// <summary>Host, user, password, exchange and port are set, and with SSL the server name.</summary>
        public bool HasRequiredParameters() =>
            !string.IsNullOrEmpty(RabbitServiceHost) && !string.IsNullOrEmpty(RabbitUser) && !string.IsNullOrEmpty(RabbitPassword)
            && !string.IsNullOrEmpty(RabbitExchange) && !string.IsNullOrEmpty(HostPort)
            && (!RabbitSslEnabled || !string.IsNullOrEmpty(RabbitSslServerName));
    }
}
