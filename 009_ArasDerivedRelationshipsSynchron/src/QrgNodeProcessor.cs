/*
 * Computes one batch step of spreading root sets through a graph of QrgNode objects. Each node's
 * new root set is rebuilt as the union of its predecessors' root sets, and the successors that
 * must be looked at again are chosen, each with a recalculation mode. GetNodesProcessingResult
 * builds one result per node without changing the node. GetSuccessorsThatRequireOfProcessing reads
 * those results and each node's current and original successor lists to pick the next nodes.
 * UpdateNodesFromResult then writes the union back and clears the per-node state. The successor
 * step must run before the update, because it reads OriginalSuccessors, which the update nulls.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.DerivedRelationships.Synchronization.Entities;

namespace Aras.DerivedRelationships.Synchronization
{
	internal class QrgNodeProcessor : IQrgNodeProcessor
	{
		private readonly IQrgLockingBehavior qrgLockingBehavior;
		private readonly IQrgNodeCreator qrgNodeCreator;

		internal QrgNodeProcessor(IQrgLockingBehavior qrgLockingBehavior, IQrgNodeCreator qrgNodeCreator)
		{
			this.qrgLockingBehavior = qrgLockingBehavior;
			this.qrgNodeCreator = qrgNodeCreator;
		}

		/// <summary>
		/// Commits each result: the node takes RootsUnion as its new root set, drops its
		/// OriginalSuccessors and goes back to mode None, so it counts as settled until it is
		/// queued again.
		/// </summary>
		public void UpdateNodesFromResult(Dictionary<QrgNode, QrgNodeProcessingResult> nodeResults)
		{
			foreach (var nodeResult in nodeResults.Values)
			{
				var node = nodeResult.QrgNode;
				UpdateNodeRootSetIds(nodeResult);
				SetNodeOriginalSuccessorsProcessed(node);
				node.RecalculationInfo.RecalculationMode = QrgNodeRecalculationMode.None;
			}
		}

		/// <summary>
		/// A null OriginalSuccessors means no change in the successor list is pending;
		/// GetNodesProcessingResult checks for this null when it sets
		/// IsRequiredOrigSuccessorsProcessing.
		/// </summary>
		private static void SetNodeOriginalSuccessorsProcessed(QrgNode node) => node.OriginalSuccessors = null;

		private static void UpdateNodeRootSetIds(QrgNodeProcessingResult result)
		{
			var node = result.QrgNode;
			var union = result.RootsUnion;
			// The set is cleared and refilled rather than replaced, so the node keeps the same set
			// object.
			node.NewRootSetIds.Clear();
			foreach (var rootId in union)
			{
				node.NewRootSetIds.Add(rootId);
			}
		}

		/// <summary>
		/// Returns the successors to queue next, keyed by item. Successors are loaded only for
		/// nodes whose root set changed or whose successor list changed. Entries that several nodes
		/// in the batch ask for are merged into one dictionary.
		/// </summary>
		public Dictionary<QualifiedItem, QrgNodeRecalculationInfo> GetSuccessorsThatRequireOfProcessing(Dictionary<QrgNode, QrgNodeProcessingResult> nodeResults)
		{
			var findRootsUnionLockMode = qrgLockingBehavior.GetOperationLockMode(QrgSynchronizationOperation.AddToNodesToProcessList);

			var nodesToProcessFurther = new HashSet<QrgNode>(nodeResults.Where(r => r.Value.IsRootSetChanged).Select(n => n.Key));
			var nodesWithProcessedOriginalsChildren = nodeResults.Where(r => r.Value.IsRequiredOrigSuccessorsProcessing).Select(n => n.Key);

			nodesToProcessFurther.UnionWith(nodesWithProcessedOriginalsChildren);
			qrgNodeCreator.LoadSuccessors(nodesToProcessFurther, findRootsUnionLockMode);

			var qualifiedItemsToProcess = new Dictionary<QualifiedItem, QrgNodeRecalculationInfo>();

			foreach (var nodeResult in nodeResults.Values)
			{
				ProcessOneNodeResult(nodeResult, qualifiedItemsToProcess);
			}

			return qualifiedItemsToProcess;
		}

		/// <summary>
		/// The two branches never both run, because IsRequiredOrigSuccessorsProcessing is only set
		/// when the root set did not change. A changed root set reaches every current and original
		/// successor; otherwise only added or removed successors are queued, since only their
		/// predecessor lists differ.
		/// </summary>
		private static void ProcessOneNodeResult(QrgNodeProcessingResult result, Dictionary<QualifiedItem, QrgNodeRecalculationInfo> qualifiedItemsToAddToProcessList)
		{
			var node = result.QrgNode;

			if (result.IsRootSetChanged)
			{
				foreach (var successor in node.Successors)
				{
					EnsureSuccessorExistsInProcessingList(successor, qualifiedItemsToAddToProcessList, result);
				}

				if (node.OriginalSuccessors != null)
				{
					foreach (var origSuccessor in node.OriginalSuccessors)
					{
						// True when the successor was removed from the node, which gives Full
						// below; a successor still present is passed as InBoth.
						var onlyInOriginalSuccessors = node.Successors.All(successor => successor != origSuccessor);
						EnsureOriginalSuccessorExistsInProcessingList(origSuccessor, qualifiedItemsToAddToProcessList, result, onlyInOriginalSuccessors);
					}
				}
			}

			if (result.IsRequiredOrigSuccessorsProcessing)
			{
				foreach (var successor in node.Successors)
				{
					// OriginalSuccessors is non-null here because the flag requires it. Successors
					// that existed before are skipped, since an unchanged root set gives them
					// nothing new.
					if (node.OriginalSuccessors.All(originalSuccessor => originalSuccessor != successor))
					{
						EnsureSuccessorExistsInProcessingList(successor, qualifiedItemsToAddToProcessList, result);
					}
				}

				foreach (var origSuccessor in node.OriginalSuccessors)
				{
					// A removed successor may lose roots that came through this node, so it is
					// passed as OnlyInOriginal, which gives Full.
					if (node.Successors.All(successor => successor != origSuccessor))
					{
						EnsureOriginalSuccessorExistsInProcessingList(origSuccessor, qualifiedItemsToAddToProcessList, result, true);
					}
				}
			}
		}

		/// <summary>
		/// Keeps an earlier Full mode for this successor; otherwise takes this predecessor's mode,
		/// listing it for an incremental union.
		/// </summary>
		private static void EnsureOriginalSuccessorExistsInProcessingList(QualifiedItem origSuccessor, Dictionary<QualifiedItem, QrgNodeRecalculationInfo> qualifiedItemsToAddToProcessList, QrgNodeProcessingResult result, bool onlyInOriginalSuccessors)
		{
			if (!qualifiedItemsToAddToProcessList.TryGetValue(origSuccessor, out var info))
			{
				info = new QrgNodeRecalculationInfo();
				qualifiedItemsToAddToProcessList.Add(origSuccessor, info);
			}

			var positionInSuccessors = onlyInOriginalSuccessors ? PositionInSuccessors.OnlyInOriginal : PositionInSuccessors.InBoth;

			var mode = GetRecalculationMode(result, positionInSuccessors);
			// Unlike the current-successor case, an existing entry that is not Full is overwritten
			// with this node's mode rather than merged with it.
			if (info.RecalculationMode != QrgNodeRecalculationMode.Full)
			{
				info.RecalculationMode = mode;
				if (mode == QrgNodeRecalculationMode.Incremental)
				{
					info.IncrementByPredecessors.Add(result.QrgNode.QualifiedItem);
				}
			}
		}

		private static void EnsureSuccessorExistsInProcessingList(QualifiedItem successor, Dictionary<QualifiedItem, QrgNodeRecalculationInfo> qualifiedItemsToAddToProcessList, QrgNodeProcessingResult result)
		{
			// A node with no OriginalSuccessors treats every current successor as newly added, so
			// the null case yields true.
			var onlyInSuccessors = result.QrgNode.OriginalSuccessors?.All(originalSuccessor => originalSuccessor != successor) ?? true;
			var position = onlyInSuccessors ? PositionInSuccessors.OnlyInSuccessors : PositionInSuccessors.InBoth;
			var mode = GetRecalculationMode(result, position);

			// An existing Full or None entry is left as it is; an incremental entry becomes Full
			// when this node needs it, and otherwise collects this node as an extra predecessor.
			if (qualifiedItemsToAddToProcessList.TryGetValue(successor, out var info))
			{
				if (info.RecalculationMode == QrgNodeRecalculationMode.Incremental)
				{
					if (mode == QrgNodeRecalculationMode.Full)
					{
						info.RecalculationMode = QrgNodeRecalculationMode.Full;
					}
					else
					{
						info.IncrementByPredecessors.Add(result.QrgNode.QualifiedItem);
					}
				}
			}
			else
			{
				info = new QrgNodeRecalculationInfo
				{
					RecalculationMode = mode,
				};

				if (info.RecalculationMode == QrgNodeRecalculationMode.Incremental)
				{
					info.IncrementByPredecessors.Add(result.QrgNode.QualifiedItem);
				}

				qualifiedItemsToAddToProcessList.Add(successor, info);
			}
		}

		/// <summary>
		/// Chooses how a successor must rebuild its union. Example: a node whose root set grew from
		/// {r1} to {r1,r2}, with IsRootSetExtended set, gives Incremental to a successor in both
		/// lists, which then adds only this node's roots. A successor found only in the original
		/// list always gets Full, because losing a predecessor can shrink its roots.
		/// </summary>
		private static QrgNodeRecalculationMode GetRecalculationMode(QrgNodeProcessingResult result, PositionInSuccessors positionInSuccessors)
		{
			switch (positionInSuccessors)
			{
				case PositionInSuccessors.OnlyInOriginal:
					return QrgNodeRecalculationMode.Full;

				case PositionInSuccessors.OnlyInSuccessors:
					// Full only when the root set changed without being extended and the successor
					// list has no pending change; otherwise a new successor just adds this node's
					// roots incrementally.
					return result.IsRootSetChanged && !result.IsRootSetExtended && result.QrgNode.OriginalSuccessors == null ?
						QrgNodeRecalculationMode.Full : QrgNodeRecalculationMode.Incremental;
				default:
					// None can come only from a successor in both lists when neither flag is set.
					if (!result.IsRootSetChanged && !result.IsRequiredOrigSuccessorsProcessing)
					{
						return QrgNodeRecalculationMode.None;
					}
					return result.IsRootSetExtended ? QrgNodeRecalculationMode.Incremental : QrgNodeRecalculationMode.Full;
			}
		}

		/// <summary>
		/// Computes each node's new union of predecessor roots, and whether it differs from the
		/// node's current root set, without changing any node. Predecessors are loaded up front
		/// only for Full nodes, because only those read their whole predecessor list.
		/// </summary>
		public Dictionary<QrgNode, QrgNodeProcessingResult> GetNodesProcessingResult(IEnumerable<QrgNode> nodes)
		{
			var findRootsUnionLockMode = qrgLockingBehavior.GetOperationLockMode(QrgSynchronizationOperation.FindRootsUnion);
			// Turned into a list once, so the Where filter and the loop go over the same nodes.
			var nodesList = nodes as IList<QrgNode> ?? nodes.ToList();
			qrgNodeCreator.LoadPredecessors(nodesList.Where(n => n.RecalculationInfo.RecalculationMode == QrgNodeRecalculationMode.Full), findRootsUnionLockMode);
			var results = new Dictionary<QrgNode, QrgNodeProcessingResult>();
			foreach (var node in nodesList)
			{
				var nodeResult = new QrgNodeProcessingResult(node);
				results.Add(node, nodeResult);
				SetResultRootsUnion(nodeResult, findRootsUnionLockMode);
				// Example: a union of {r1,r2} against a current set of {r1} marks the root set as
				// changed; equal sets leave the flag false.
				nodeResult.IsRootSetChanged = !nodeResult.RootsUnion.SetEquals(node.NewRootSetIds);
				nodeResult.IsRequiredOrigSuccessorsProcessing = !nodeResult.IsRootSetChanged && (node.OriginalSuccessors != null);
			}
			return results;
		}

		private void SetResultRootsUnion(QrgNodeProcessingResult result, QrgLockMode findRootsUnionLockMode)
		{
			var node = result.QrgNode;
			// Full rebuilds the union from all predecessors. Incremental starts from the node's
			// current roots and adds only those of the listed predecessors, so it can grow the set
			// but never shrink it.
			if (node.RecalculationInfo.RecalculationMode == QrgNodeRecalculationMode.Full)
			{
				var predecessorsNodes = qrgNodeCreator.GetQrgNodes(node.Predecessors, findRootsUnionLockMode);
				foreach (var predNode in predecessorsNodes)
				{
					result.RootsUnion.UnionWith(predNode.NewRootSetIds);
				}
			}
			else if (node.RecalculationInfo.RecalculationMode == QrgNodeRecalculationMode.Incremental)
			{
				result.RootsUnion.UnionWith(node.NewRootSetIds);
				var nodes = qrgNodeCreator.GetQrgNodes(node.RecalculationInfo.IncrementByPredecessors, findRootsUnionLockMode);
				foreach (var predNode in nodes)
				{
					result.RootsUnion.UnionWith(predNode.NewRootSetIds);
				}
			}
		}
	}
}
