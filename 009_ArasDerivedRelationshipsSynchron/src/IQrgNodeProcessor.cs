/*
 * One call produces a result per node. The other two take that same dictionary, one returning
 * recalculation info keyed by qualified item.
 */
using Aras.DerivedRelationships.Synchronization.Entities;
using System.Collections.Generic;

namespace Aras.DerivedRelationships.Synchronization
{
    internal interface IQrgNodeProcessor
    {
        Dictionary<QrgNode, QrgNodeProcessingResult> GetNodesProcessingResult(IEnumerable<QrgNode> nodes);

        Dictionary<QualifiedItem, QrgNodeRecalculationInfo> GetSuccessorsThatRequireOfProcessing(Dictionary<QrgNode, QrgNodeProcessingResult> nodeResults);

        void UpdateNodesFromResult(Dictionary<QrgNode, QrgNodeProcessingResult> nodeResults);
    }
}
