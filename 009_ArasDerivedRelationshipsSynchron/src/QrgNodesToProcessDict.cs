/*
 * Holds the pending batch of nodes, one per QualifiedItem, and merges repeat requests so each item
 * is processed once per batch in the strongest mode asked for. GetNodesToProcess hands out the
 * current batch and empties it; nodes queued after that form the next batch.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aras.DerivedRelationships.Synchronization.Entities;

namespace Aras.DerivedRelationships.Synchronization
{
	internal class QrgNodesToProcessDict : IQrgNodesToProcessCollection, IEnumerable<QrgNode>
	{
		private readonly Dictionary<QualifiedItem, QrgNode> qryNodeByQualifiedItem = new Dictionary<QualifiedItem, QrgNode>();

		public bool IsEmpty => !qryNodeByQualifiedItem.Any();

		public IEnumerable<QrgNode> GetNodesToProcess()
		{
			// Copied before Clear so the returned batch survives while new nodes are added during
			// processing.
			var res = qryNodeByQualifiedItem.Values.ToArray();
			qryNodeByQualifiedItem.Clear();
			return res;
		}

		public void EnsureExists(QrgNode nodeToAdd, QrgNodeRecalculationInfo recalculationInfo)
		{
			if (!qryNodeByQualifiedItem.TryGetValue(nodeToAdd.QualifiedItem, out var existingNode))
			{
				nodeToAdd.RecalculationInfo = recalculationInfo;
				qryNodeByQualifiedItem.Add(nodeToAdd.QualifiedItem, nodeToAdd);
				return;
			}

			// Merge order: a None entry is replaced by anything, an Incremental entry gives way to
			// Full or gathers more predecessors, and an existing Full entry is kept as it is.
			if (existingNode.RecalculationInfo.RecalculationMode == QrgNodeRecalculationMode.None)
			{
				existingNode.RecalculationInfo = recalculationInfo;
				return;
			}

			if (existingNode.RecalculationInfo.RecalculationMode == QrgNodeRecalculationMode.Incremental)
			{
				if (recalculationInfo.RecalculationMode == QrgNodeRecalculationMode.Full)
				{
					existingNode.RecalculationInfo = recalculationInfo;
				}
				else if (recalculationInfo.RecalculationMode == QrgNodeRecalculationMode.Incremental)
				{
					existingNode.RecalculationInfo.IncrementByPredecessors.AddRange(recalculationInfo.IncrementByPredecessors);
				}
			}
		}

		public IEnumerator<QrgNode> GetEnumerator() => qryNodeByQualifiedItem.Values.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
