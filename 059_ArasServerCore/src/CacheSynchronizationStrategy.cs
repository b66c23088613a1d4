/*
 * Base for one synchronization step. Subclasses state its segment, its threading and its broker
 * type, where null means any broker. ItemCache and Connection must be set before Synchronize is
 * called.
 */
using Aras.IOME;
using Aras.Server.Core.ConfigSections;

namespace Aras.Server.Core
{
    internal abstract class CacheSynchronizationStrategy
    {
        public abstract CacheSegmentType CacheSegmentType { get; }
        public abstract bool RunInThread { get; }
        public abstract CacheConfig.CacheInvalidationBrokerType? CacheInvalidationBrokerType { get; }

        public ItemCache ItemCache { get; set; }
        public IInnovatorDatabase Connection { get; set; }

        public abstract void Synchronize();
    }
}
