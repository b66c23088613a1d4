namespace Aras.Vault.Server.Configuration
{
    /// <summary>
    /// The RedisDataStorage section: when Enabled, transactions are kept in Redis instead of memory.
    /// </summary>
    internal class RedisDataStorageConfig
    {
        public bool Enabled { get; private set; }
        public string ConnectionString { get; private set; }
        public string KeyPrefix { get; private set; }
    }
}
