using System.Collections.Generic;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.ItemAnalysis.Analyzers
{
    /// <summary>
    /// Performs a visit for each <see cref="ColumnReferenceExpression"/> node in parsed SQL expression.
    /// </summary>
    /// <remarks>
    /// For detailed information about visitors, see https://msdn.microsoft.com/en-us/library/microsoft.sqlserver.transactsql.scriptdom.tsqlfragmentvisitor(v=sql.120).aspx.
    /// </remarks>
    internal class ColumnReferenceVisitor : TSqlFragmentVisitor
    {
        /// <summary>
        /// Records the node, then calls base so column references nested inside it, such as in
        /// subqueries, are also visited.
        /// </summary>
        public override void ExplicitVisit(ColumnReferenceExpression node)
        {
            ColumnReferences.Add(node);
            base.ExplicitVisit(node);
        }
        /// <summary>
        /// Returns list of column references that were found in provided SQL expression.
        /// </summary>
        public ICollection<ColumnReferenceExpression> ColumnReferences { get; } = new List<ColumnReferenceExpression>();
    }
}
