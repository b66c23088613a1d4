using System.Collections.Generic;
using System.Linq;

namespace Aras.QueryBuilder
{
    /// <summary>
    /// A class that encapsulates query definition and additional information about execution.
    /// </summary>
    public class QueryDefinition
    {
        /// <summary>
        /// A query definition.
        /// </summary>
        public QueryItem QueryItem { get; set; }

        /// <summary>
        /// Represents refIds in the query hierarchy. Needed to correctly refer to other queries for calculated values.
        /// </summary>
        internal IEnumerable<string> ExecutionPath { get; set; }

        /// <summary>
        /// Makes a new ExecutionPath list so the clone's path is independent; QueryItem and
        /// ExecutionPath must be non-null here.
        /// </summary>
        internal QueryDefinition Clone()
        {
            return new QueryDefinition
            {
                QueryItem = QueryItem.Clone(),
                ExecutionPath = ExecutionPath.ToList(),
            };
        }
    }
}
