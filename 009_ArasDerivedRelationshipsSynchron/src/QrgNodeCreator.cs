/*
 * Builds graph nodes for qualified items from the data loader and keeps one QrgNode per qualified
 * item in the shared working set, so later requests reuse the same node instance. Each loading
 * path sends the loaded node records through GetNodeAndEnsureExistsInWorkingSet, which adds nodes
 * that are missing and raises the lock mode of cached ones. Successor and predecessor lists are
 * filled lazily, only for nodes whose list is still null, with one batched loader call per
 * request. Lock checks compare QrgLockMode values, and a greater value counts as a stronger lock.
 */
using Aras.DerivedRelationships.Synchronization.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Aras.DerivedRelationships.Synchronization
{
	internal class QrgNodeCreator : IQrgNodeCreator
	{
		private readonly IQrgDataLoader qrgDataLoader;

		private readonly QrgWorkingSet qrgWorkingSet;

		internal QrgNodeCreator(QrgWorkingSet qrgWorkingSet, IQrgDataLoader qrgDataLoader)
		{
			this.qrgWorkingSet = qrgWorkingSet;
			this.qrgDataLoader = qrgDataLoader;
		}

		public IEnumerable<QrgNode> GetQrgNodes(IEnumerable<QualifiedItem> qualifiedItems, QrgLockMode lockMode)
		{
			List<QrgNode> ret = new List<QrgNode>();
			List<QualifiedItem> uncachedQualifiedItems = new List<QualifiedItem>();
			foreach (QualifiedItem qualifiedItem in qualifiedItems)
			{
				// A cached node is reused only if it already holds a lock at least as strong as
				// the one requested; otherwise the item is reloaded so the loader can take the
				// stronger lock.
				if (qrgWorkingSet.TryGetNode(qualifiedItem, out var foundNode) && foundNode.LockMode >= lockMode)
				{
					ret.Add(foundNode);
				}
				else
				{
					uncachedQualifiedItems.Add(qualifiedItem);
				}
			}
			// Skips the loader when the working set served every item; the result lists cached
			// nodes first and loaded ones after, not in input order.
			if (uncachedQualifiedItems.Any())
			{
				foreach (QrgNodeBase qrgNodeBase in qrgDataLoader.GetNodes(uncachedQualifiedItems, lockMode))
				{
					QrgNode foundQrgNode = GetNodeAndEnsureExistsInWorkingSet(qrgNodeBase, lockMode);
					ret.Add(foundQrgNode);
				}
			}
			return ret;
		}

		/// <param name="isBeforeDataChange"> indicates that we want to load data from database which exist before data change 
		/// instead if newly created data after patch data change </param>
		public IEnumerable<QrgNode> GetQrgNodes(IEnumerable<ItemInfo> itemInfos, bool isBeforeDataChange, QrgLockMode lockMode)
		{
			var foundQrgNodeBases = isBeforeDataChange
				? qrgDataLoader.GetExistingNodes(itemInfos, lockMode).ToList()
				: qrgDataLoader.GetCandidateNodes(itemInfos, lockMode).ToList();

			List<QrgNode> ret = new List<QrgNode>();
			foreach (QrgNodeBase foundQrgNodeBase in foundQrgNodeBases)
			{
				QrgNode foundQrgNode = GetNodeAndEnsureExistsInWorkingSet(foundQrgNodeBase, lockMode);
				// Null means the successors were never loaded; an empty collection means the node
				// is known to have none.
				bool successorsAreUnknown = foundQrgNode.OriginalSuccessors == null;
				if (successorsAreUnknown)
				{
					if (isBeforeDataChange)
					{
						FillOriginalSuccessors(foundQrgNode, lockMode);
					}
					else
					{
						// A candidate node built from data after the change has no earlier
						// successors to record.
						foundQrgNode.OriginalSuccessors = new QualifiedItem[0];
					}
				}
				// Only candidate nodes whose query item is a root take their root set ids from the
				// loaded record, replacing any ids already gathered.
				bool isApplyEnable = !isBeforeDataChange && qrgDataLoader.IsRoot(foundQrgNode.QualifiedItem.QueryItemId);
				if (isApplyEnable)
				{
					foundQrgNode.NewRootSetIds.Clear();
					foreach (string foundQrgNodeRootSetId in foundQrgNodeBase.OriginalRootSetIds)
					{
						foundQrgNode.NewRootSetIds.Add(foundQrgNodeRootSetId);
					}
				}

				ret.Add(foundQrgNode);
			}

			return ret;
		}

		private void FillOriginalSuccessors(QrgNode node, QrgLockMode lockMode)
		{
			var qualifiedItemsAndSuccessors = qrgDataLoader.GetSuccessors(new[] { node.QualifiedItem }, lockMode);
			// An item missing from the loader's dictionary is treated as having no successors.
			IEnumerable<QrgNodeBase> found = qualifiedItemsAndSuccessors.ContainsKey(node.QualifiedItem)
				? qualifiedItemsAndSuccessors[node.QualifiedItem]
				: new QrgNodeBase[0];
			var originalSuccessors = new System.Collections.ObjectModel.Collection<QualifiedItem>();
			foreach (var item in found)
			{
				GetNodeAndEnsureExistsInWorkingSet(item, lockMode);
				originalSuccessors.Add(item.QualifiedItem);
			}
			node.OriginalSuccessors = originalSuccessors;
		}

		/// <summary>
		/// When the working set already holds the node, it keeps the greater of its own lock mode
		/// and the loaded record's lock mode, so a lock is never lowered here.
		/// </summary>
		private QrgNode GetNodeAndEnsureExistsInWorkingSet(QrgNodeBase nodeBase, QrgLockMode lockMode)
		{
			if (!qrgWorkingSet.TryGetNode(nodeBase.QualifiedItem, out var foundQrgNode))
			{
				foundQrgNode = new QrgNode(nodeBase);
				qrgWorkingSet.Add(foundQrgNode);
			}
			else if(foundQrgNode.LockMode < nodeBase.LockMode)
			{
				foundQrgNode.LockMode = nodeBase.LockMode;
			}

			return foundQrgNode;
		}

		public void LoadSuccessors(IEnumerable<QrgNode> nodesArg, QrgLockMode lockMode)
		{
			// This filter is deferred and runs again at each use; the loop still visits the same
			// nodes, because it only sets Successors on the node being visited.
			var nodesWithoutSuccessors = nodesArg.Where(n => n.Successors == null);
			if (!nodesWithoutSuccessors.Any())
			{
				return;
			}

			var qualifiedItemsAndSuccessors = qrgDataLoader.GetSuccessors(nodesWithoutSuccessors.Select(n => n.QualifiedItem), lockMode);
			foreach (var node in nodesWithoutSuccessors)
			{
				IEnumerable<QrgNodeBase> found = qualifiedItemsAndSuccessors.ContainsKey(node.QualifiedItem)
					? qualifiedItemsAndSuccessors[node.QualifiedItem]
					: new QrgNodeBase[0];

				// Each successor is registered in the working set, so its node can later be found
				// by the qualified item stored here.
				node.Successors = found.Select(nodeBaseSuccessor => GetNodeAndEnsureExistsInWorkingSet(nodeBaseSuccessor, lockMode).QualifiedItem).ToList();
			}
		}

		public void LoadPredecessors(IEnumerable<QrgNode> nodesArg, QrgLockMode lockMode)
		{
			var nodesWithoutPredecessors = nodesArg.Where(n => n.Predecessors == null);
			if (!nodesWithoutPredecessors.Any())
			{
				return;
			}
			// Mirrors LoadSuccessors, and items absent from the loader's result get an empty
			// predecessor list.
			var qualifiedItemsAndPredecessors = qrgDataLoader.GetPredecessors(nodesWithoutPredecessors.Select(n => n.QualifiedItem), lockMode);
			foreach (var node in nodesWithoutPredecessors)
			{
				IEnumerable<QrgNodeBase> found = qualifiedItemsAndPredecessors.ContainsKey(node.QualifiedItem)
					? qualifiedItemsAndPredecessors[node.QualifiedItem]
					: new QrgNodeBase[0];

				node.Predecessors = found.Select(nodeBasePredecessor => GetNodeAndEnsureExistsInWorkingSet(nodeBasePredecessor, lockMode).QualifiedItem).ToList();
			}
		}
	}
}
