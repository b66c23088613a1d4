/*
 * Drives a synchronisation run. Items are queued in Full mode, then batches are taken from the
 * process collection and handed to the node processor until a pass queues no further nodes.
 * Finally, each non-root node's original and new root sets are compared to list added and deleted
 * UnidrInfo entries. Items reported before a data change become nodes at once, while items
 * reported after it are buffered and only resolved when Execute starts, so AddToProcessList calls
 * must come before Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.DerivedRelationships.Synchronization.Entities;

namespace Aras.DerivedRelationships.Synchronization
{
	internal class QrgSynchronizer : IQrgSynchronizer
	{
		private readonly IQrgNodesToProcessCollection nodesToProcessCollection;
		private readonly IQrgDataLoader qrgDataLoader;
		private readonly IQrgLockingBehavior qrgLockingbehavior;
		private readonly IQrgNodeProcessor qrgNodeProcessor;
		private readonly Lazy<IQrgLogger> lazyLogger;
		private readonly QrgWorkingSet qrgWorkingSet;
		private readonly IQrgNodeCreator qrgNodeCreator;
		/// <summary>
		/// Filled by AddToProcessList and read once at the start of Execute.
		/// </summary>
		private readonly List<ItemInfo> afterDataChangeItemInfos = new List<ItemInfo>();

		internal QrgSynchronizer(QrgWorkingSet qrgWorkingSet, IQrgDataLoader qrgDataLoader, IQrgLockingBehavior qrgLockingBehavior, IQrgNodesToProcessCollection nodesToProcessCollection, IQrgNodeCreator qrgNodeCreator, IQrgNodeProcessor qrgNodeProcessor, Lazy<IQrgLogger> lazyLogger)
		{
			this.qrgWorkingSet = qrgWorkingSet;
			this.qrgDataLoader = qrgDataLoader;
			qrgLockingbehavior = qrgLockingBehavior;
			this.lazyLogger = lazyLogger;
			this.nodesToProcessCollection = nodesToProcessCollection;
			this.qrgNodeCreator = qrgNodeCreator;
			this.qrgNodeProcessor = qrgNodeProcessor;
		}

		public void AddToProcessList(IEnumerable<ItemInfo> itemInfos, bool beforeDataChange)
		{
			// Before-change items are turned into nodes now and queued as Full; after-change items
			// are only recorded and are resolved in Execute.
			if (beforeDataChange)
			{
				var nodesToAdd = qrgNodeCreator.GetQrgNodes(itemInfos, true, qrgLockingbehavior.GetOperationLockMode(QrgSynchronizationOperation.AddToNodesToProcessList));
				AddNodesToProcessCollectionInFullRecalculationMode(nodesToAdd);
			}
			else
			{
				afterDataChangeItemInfos.AddRange(itemInfos);
			}
		}

		public QrgSynchronizationResult Execute()
		{
			var nodesToProcess = qrgNodeCreator.GetQrgNodes(afterDataChangeItemInfos, false, qrgLockingbehavior.GetOperationLockMode(QrgSynchronizationOperation.AddToNodesToProcessList));
			AddNodesToProcessCollectionInFullRecalculationMode(nodesToProcess);

			lazyLogger.Value.LogWorkingSet(qrgWorkingSet, "before call of ProcessNode");

			// Each pass takes the whole current batch; ProcessNodes may queue successors, and the
			// loop stops once a pass queues nothing.
			while (!nodesToProcessCollection.IsEmpty)
			{
				var nodes = nodesToProcessCollection.GetNodesToProcess();

				lazyLogger.Value.LogQrgNodes(nodes, "before call of ProcessNode");

				ProcessNodes(nodes);

				lazyLogger.Value.LogNodesToProcessQueue(nodesToProcessCollection, "after call of ProcessNode");

				lazyLogger.Value.LogWorkingSet(qrgWorkingSet, "after call of ProcessNode");
			}

			// Example: original roots {r1,r2} and new roots {r2,r3} yield a deleted entry for r1
			// and an added entry for r3; nodes whose item is a root are skipped.
			var calculatedNodes = qrgWorkingSet.GetAllNodes();
			var addedUnidrs = new List<UnidrInfo>();
			var deletedUnidrs = new List<UnidrInfo>();

			foreach (var node in calculatedNodes)
			{
				if (!qrgDataLoader.IsRoot(node.QualifiedItem.QueryItemId))
				{
					foreach (var removedRootId in node.OriginalRootSetIds.Except(node.NewRootSetIds))
					{
						deletedUnidrs.Add(new UnidrInfo() {QualifiedItem = node.QualifiedItem, RootId = removedRootId});
					}
					foreach (var addedRootId in node.NewRootSetIds.Except(node.OriginalRootSetIds))
					{
						addedUnidrs.Add(new UnidrInfo() {QualifiedItem = node.QualifiedItem, RootId = addedRootId});
					}
				}
			}

			return new QrgSynchronizationResult(addedUnidrs, deletedUnidrs);
		}

		private void AddNodesToProcessCollectionInFullRecalculationMode(IEnumerable<QrgNode> nodes)
		{
			foreach (var node in nodes)
			{
				var recalcInfo = new QrgNodeRecalculationInfo
				{
					RecalculationMode = QrgNodeRecalculationMode.Full,
				};

				nodesToProcessCollection.EnsureExists(node, recalcInfo);
			}
		}

		private void ProcessNodes(IEnumerable<QrgNode> nodes)
		{
			var nodesResults = qrgNodeProcessor.GetNodesProcessingResult(nodes);

			lazyLogger.Value.LogWorkingSet(qrgWorkingSet, "after a.Find a union - RootsUnion - of new_root_sets of the node predecessors.");

			var nodesToAddToProcessList = qrgNodeProcessor.GetSuccessorsThatRequireOfProcessing(nodesResults);

			// Must come after GetSuccessorsThatRequireOfProcessing, which still reads the
			// OriginalSuccessors that this call clears.
			qrgNodeProcessor.UpdateNodesFromResult(nodesResults);

			AddNodesToProcessCollection(nodesToAddToProcessList);
		}

		private void AddNodesToProcessCollection(Dictionary<QualifiedItem, QrgNodeRecalculationInfo> nodesToAddToProcessList)
		{
			foreach (var node in nodesToAddToProcessList)
			{
				// Looks up one item at a time; First expects the creator to return a node for the
				// key.
				var qrgNode = qrgNodeCreator.GetQrgNodes(new[] {node.Key}, qrgLockingbehavior.GetOperationLockMode(QrgSynchronizationOperation.AddToNodesToProcessList)).First();
				nodesToProcessCollection.EnsureExists(qrgNode, node.Value);
			}
		}
	}
}
