/*
 * Queues item infos, flagged before or after a data change, then runs and returns the result.
 */
using Aras.DerivedRelationships.Synchronization.Entities;
using System.Collections.Generic;

namespace Aras.DerivedRelationships.Synchronization
{
    internal interface IQrgSynchronizer
    {
        void AddToProcessList(IEnumerable<ItemInfo> itemInfos, bool beforeDataChange);

        QrgSynchronizationResult Execute();
    }
}
