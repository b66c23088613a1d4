/*
 * Synchronization step that removes the single cache entry whose id the subclass supplies.
 */
using Aras.IOME;

namespace Aras.Server.Core
{
    internal abstract class ClearByIdStrategy : CacheSynchronizationStrategy
    {
        public abstract string Id { get; }

        public override void Synchronize()
        {
            ItemCache.Remove(Id);
        }
    }
}
