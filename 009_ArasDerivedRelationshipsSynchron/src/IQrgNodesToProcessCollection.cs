/*
 * An enumerable of nodes waiting to be processed, each added along with its recalculation info.
 */
using Aras.DerivedRelationships.Synchronization.Entities;
using System.Collections.Generic;

namespace Aras.DerivedRelationships.Synchronization
{
    internal interface IQrgNodesToProcessCollection : IEnumerable<QrgNode>
    {
        void EnsureExists(QrgNode item, QrgNodeRecalculationInfo recalculationInfo);

        bool IsEmpty { get; }

        IEnumerable<QrgNode> GetNodesToProcess();
    }
}
