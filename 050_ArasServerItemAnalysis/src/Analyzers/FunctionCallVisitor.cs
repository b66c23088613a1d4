/*
 * Collects each FunctionCall node reached while a SQL fragment is visited and exposes them
 * read-only, in visit order, through FunctionCalls.
 */
using System.Collections.Generic;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.ItemAnalysis.Analyzers
{
  internal sealed class FunctionCallVisitor : TSqlConcreteFragmentVisitor
  {
    private readonly List<FunctionCall> _functionCalls;
    public IReadOnlyCollection<FunctionCall> FunctionCalls => _functionCalls;

    public FunctionCallVisitor()
    {
      _functionCalls = new List<FunctionCall>();
    }

    public override void ExplicitVisit(FunctionCall node)
    {
      _functionCalls.Add(node);
    }
  }
}
