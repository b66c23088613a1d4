/*
 * Collects each ColumnReferenceExpression reached while a SQL fragment is visited into
 * ColumnReferences, in visit order. A new instance starts empty.
 */
using System.Collections.Generic;

using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.ItemAnalysis.Analyzers
{
  internal sealed class ColumnReferenceVisitor : TSqlConcreteFragmentVisitor
  {
    public ICollection<ColumnReferenceExpression> ColumnReferences { get; }

    public ColumnReferenceVisitor()
    {
      ColumnReferences = new List<ColumnReferenceExpression>();
    }

    /// <summary>
    /// Each visited column reference is appended, so a column used twice appears twice.
    /// </summary>
    public override void ExplicitVisit(ColumnReferenceExpression node)
    {
      ColumnReferences.Add(node);
    }
  }
}
