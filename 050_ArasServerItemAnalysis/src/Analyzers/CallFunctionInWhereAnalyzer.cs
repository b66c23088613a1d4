/*
 * Reports a "WhereAttribute" violation for each function call in an item's parsed where clause
 * whose name is not on a small allow list. FindUsedFunctionNames walks the clause with
 * FunctionCallVisitor and yields the called names. FunctionsShouldBeAllowed then filters them
 * against the list, so a clause that calls LOWER twice produces two violations. Every violation
 * points at the where attribute's XML node, not at the call itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.ItemAnalysis.Analyzers
{
  internal class CallFunctionInWhereAnalyzer : SqlInWhereAttributeAnalyzer
  {
    /// <summary>
    /// Names are matched with OrdinalIgnoreCase, so "getdate" and "GetUtcDate" pass too.
    /// </summary>
    private static readonly string[] AllowedFunctionNames = { "GETUTCDATE", "GETDATE" };

    protected override void AnalyzeWhereAttribute(WhereAttributeModel whereModel, ItemAnalysisContext itemAnalysisContext)
    {
      FunctionsShouldBeAllowed(FindUsedFunctionNames(whereModel.WhereClause), whereModel, itemAnalysisContext);
    }

    private static void FunctionsShouldBeAllowed(IEnumerable<Identifier> functions, WhereAttributeModel whereModel, ItemAnalysisContext itemAnalysisContext)
    {
      // Identifier.Value is the name without brackets or quotes, so a bracketed call such as
      // [GETDATE]() is judged by GETDATE.
      foreach (string functionName in functions.Select(i => i.Value).Where(n => !AllowedFunctionNames.Contains(n, StringComparer.OrdinalIgnoreCase)))
      {
        var violation = new Violation(
          "WhereAttribute",
          string.Format(CultureInfo.InvariantCulture, ArasItemAnalysisResources.CallOfFunctionIsNotAllowedViolationFormatMessage, functionName),
          new ViolationLocation(whereModel.Node));
        itemAnalysisContext.ReportViolation(violation);
      }
    }

    private static IEnumerable<Identifier> FindUsedFunctionNames(TSqlFragment fragment)
    {
      var finder = new FunctionCallVisitor();
      // Accept drives the visitor over the whole fragment, filling finder.FunctionCalls before the
      // names are read.
      fragment.Accept(finder);
      return finder.FunctionCalls.Select(c => c.FunctionName);
    }
  }
}
