/*
 * Writes diagnostic output for the working set, the processing queue or a list of nodes, each with
 * a comment.
 */
using Aras.DerivedRelationships.Synchronization.Entities;
using System.Collections.Generic;

namespace Aras.DerivedRelationships.Synchronization
{
    internal interface IQrgLogger
    {
        void LogWorkingSet(QrgWorkingSet qrgWorkingSet, string comment);

        void LogNodesToProcessQueue(IEnumerable<QrgNode> nodesToProcessQueue, string comment);

        void LogQrgNodes(IEnumerable<QrgNode> qrgNodes, string comment);
    }
}
