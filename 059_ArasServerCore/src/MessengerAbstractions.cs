#nullable enable
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>
    /// Fabric to create a new <see cref="ICacheInvalidationBroker"/> instance for a specific database and cache type.
    /// </summary>
    internal interface ICacheInvalidationBrokerFactory
    {
        /// <summary>
        /// Get cached <see cref="ICacheInvalidationBroker"/> for cache invalidation feature or create a new one if not exists.
        /// Cache key is a combination of <see cref="CacheSegmentType"/> and database name from <see cref="ICacheManager"/>.
        /// </summary>
        /// <param name="cacheSegmentType">The type of cache for which the broker is created.</param>
        /// <param name="cacheManager">The cache manager instance (usually this instance is associated with database).</param>
        /// <returns>A new instance of <see cref="ICacheInvalidationBroker"/>.</returns>
        ICacheInvalidationBroker GetOrCreate(CacheSegmentType cacheSegmentType, ICacheManager cacheManager);
    }

    /// <summary>
    /// Abstraction of messenger for inter-process communication.
    /// </summary>
    internal interface IMessenger
    {
        /// <summary>
        /// Sends a message to the exchange.
        /// </summary>
        /// <param name="message">The message to be sent.</param>
        void Send(string message);

        /// <summary>
        /// Start a listener if has not already started.
        /// </summary>
        /// <param name="callback">The callback to be invoked when a message is received.</param>
        /// <param name="listeningRecoveredAction">The action to be invoked when the listener is recovered after a failure.</param>
        void EnsureListeningStarted(System.Action<string> callback, System.Action listeningRecoveredAction);

        /// <summary>
        /// Close the listener and any other resources.
        /// </summary>
        public void Close();

        /// <summary>
        /// Check if the messenger is listening for messages.
        /// </summary>
        /// <returns>True if messenger is listening, false otherwise.</returns>
        bool IsListening();
    }

    /// <summary>
    /// Fabric to create a new <see cref="IMessenger"/> instance.
    /// </summary>
    internal interface IMessengerFactory
    {
        /// <summary>
        /// Create a new <see cref="IMessenger"/> instance if not already created for the specified cache segment type and database name,
        /// otherwise return existing instance.
        /// </summary>
        /// <param name="cacheSegmentType">The type of the cache for this messenger.</param>
        /// <param name="databaseName">The database name for this messenger.</param>
        /// <remarks>Thread-safe. Two instances of messenger with same parameters cannot be created simultaneously.</remarks>
        IMessenger CreateIfNotExists(CacheSegmentType cacheSegmentType, string databaseName);
    }
}
