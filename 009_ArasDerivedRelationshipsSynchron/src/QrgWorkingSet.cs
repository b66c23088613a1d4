/*
 * Keeps at most one node per qualified item, with lookup by value equality.
 */
using Aras.DerivedRelationships.Synchronization.Entities;
using System.Collections.Generic;

namespace Aras.DerivedRelationships.Synchronization
{
    internal class QrgWorkingSet
    {
        /// <summary>
        /// Keys use QualifiedItem equality, so two separate instances with the same ids share a
        /// slot.
        /// </summary>
        private readonly Dictionary<QualifiedItem, QrgNode> qryNodeByQualifiedItem = new Dictionary<QualifiedItem, QrgNode>();

        internal void Add(QrgNode node)
        {
            // Uses the indexer, not Dictionary.Add, so a node with the same key replaces the
            // earlier one instead of throwing.
            qryNodeByQualifiedItem[node.QualifiedItem] = node;
        }

        internal bool Contains(QualifiedItem qualifiedItem)
        {
            return qryNodeByQualifiedItem.ContainsKey(qualifiedItem);
        }

        internal IEnumerable<QrgNode> GetAllNodes()
        {
            // Returns the dictionary's live value collection. Calling Add while enumerating it
            // makes the enumeration throw.
            return qryNodeByQualifiedItem.Values;
        }

        internal bool TryGetNode(QualifiedItem qualifiedItem, out QrgNode node)
        {
            return qryNodeByQualifiedItem.TryGetValue(qualifiedItem, out node);
        }
    }
}
