/*
 * Loads node data, each call taking a lock mode. Nodes are looked up from qualified items or from
 * item infos, the latter in either existing or candidate form. Successors and predecessors come
 * back as maps from each qualified item to its base nodes.
 */
using Aras.DerivedRelationships.Synchronization.Entities;
using System.Collections.Generic;

namespace Aras.DerivedRelationships.Synchronization
{
    internal interface IQrgDataLoader
    {
        IEnumerable<QrgNodeBase> GetNodes(IEnumerable<QualifiedItem> items, QrgLockMode lockMode);

        bool IsRoot(string queryItemId);

        IEnumerable<QrgNodeBase> GetExistingNodes(IEnumerable<ItemInfo> items, QrgLockMode lockMode);

        IEnumerable<QrgNodeBase> GetCandidateNodes(IEnumerable<ItemInfo> items, QrgLockMode lockMode);

        Dictionary<QualifiedItem, IEnumerable<QrgNodeBase>> GetSuccessors(IEnumerable<QualifiedItem> nodes, QrgLockMode lockMode);

        Dictionary<QualifiedItem, IEnumerable<QrgNodeBase>> GetPredecessors(IEnumerable<QualifiedItem> nodes, QrgLockMode lockMode);
    }
}
