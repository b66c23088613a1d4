/*
 * Session-segment step that runs on a background connection under any broker. It reads the
 * ActiveUserInfo entries cached under a fixed id and asks ActiveUserInfo.GetInvalidIds, using its
 * connection, which of them are invalid. It then removes those ids, and does nothing when no
 * entries are cached.
 */
using Aras.IOME;
using Aras.Server.Core.ConfigSections;
using System;

namespace Aras.Server.Core
{
    internal class SynchronizeActiveUserInfoStrategy : CacheSynchronizationStrategy
    {
        public override void Synchronize()
        {
            var cachedValues = ItemCache.GetItemsById("7FDF2CA0037F42B88DCA349C173C42C4");

            if (cachedValues == null)
                return;

            ActiveUserInfo[] cachedAuiArray = new ActiveUserInfo[cachedValues.Count];
            cachedValues.CopyTo(cachedAuiArray);

            ItemCache.Remove(ActiveUserInfo.GetInvalidIds(cachedAuiArray, Connection));
        }

        public override CacheSegmentType CacheSegmentType => CacheSegmentType.Session;

        public override bool RunInThread => true;

        public override CacheConfig.CacheInvalidationBrokerType? CacheInvalidationBrokerType => null;
    }
}
