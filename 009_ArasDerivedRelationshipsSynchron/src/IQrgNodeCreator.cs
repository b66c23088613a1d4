/*
 * Builds full nodes from qualified items or from item infos, with a flag for before the data
 * change. The other two members take nodes that already exist, plus a lock mode.
 */
using Aras.DerivedRelationships.Synchronization.Entities;
using System.Collections.Generic;

namespace Aras.DerivedRelationships.Synchronization
{
    internal interface IQrgNodeCreator
    {
        IEnumerable<QrgNode> GetQrgNodes(IEnumerable<QualifiedItem> qualifiedItems, QrgLockMode lockMode);

        IEnumerable<QrgNode> GetQrgNodes(IEnumerable<ItemInfo> itemInfos, bool isBeforeDataChange, QrgLockMode lockMode);

        void LoadSuccessors(IEnumerable<QrgNode> nodesArg, QrgLockMode lockMode);

        void LoadPredecessors(IEnumerable<QrgNode> nodesArg, QrgLockMode lockMode);
    }
}
