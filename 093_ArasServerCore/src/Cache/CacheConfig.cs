namespace Aras.Server.Core.ConfigSections
{
    /// <summary>The server's cache settings: how invalidations reach the other server nodes.</summary>
    public class CacheConfig
    {
        public enum CacheInvalidationBrokerType
        {
            /// <summary>One node: invalidations stay in this process.</summary>
            HttpRuntimeInvalidationBroker,
            /// <summary>Several nodes: invalidations travel through the RabbitMQ broker.</summary>
            MessageQueueInvalidationBroker,
        }

        public CacheInvalidationBrokerType InvalidationBrokerType { get; set; }

        public RabbitMQConfig RabbitConfig { get; set; } = new RabbitMQConfig();
    }
}
