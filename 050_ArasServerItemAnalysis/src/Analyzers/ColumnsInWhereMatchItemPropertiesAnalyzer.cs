/*
 * Checks that each column referenced in an item's where clause is a column of the item type's
 * properties, and that any table qualifier names the item type's table. It does nothing when the
 * item's database model is empty. WhereClauseParser finds the column references and splits each
 * one into column and table names. Both comparisons ignore case, and each failed check reports its
 * own violation at the where attribute node.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.ItemAnalysis.Analyzers
{
  internal sealed class ColumnsInWhereMatchItemPropertiesAnalyzer : SqlInWhereAttributeAnalyzer
  {
    protected override void AnalyzeWhereAttribute(WhereAttributeModel whereModel, ItemAnalysisContext itemAnalysisContext)
    {
      // With an empty database model there is nothing to compare against, so no checks run and no
      // violations are reported.
      if (itemAnalysisContext.Model.DatabaseModel.IsEmpty)
      {
        return;
      }

      ColumnReferencesShouldMatchItemPropertyColumns(WhereClauseParser.FindColumnReferences(whereModel.WhereClause), whereModel, itemAnalysisContext);
    }

    private static void ColumnReferencesShouldMatchItemPropertyColumns(ICollection<ColumnReferenceExpression> columnReferences, WhereAttributeModel whereModel, ItemAnalysisContext context)
    {
      string tableName = context.Model.DatabaseModel.TableName;
      // OrdinalIgnoreCase lets "NAME" in the clause match a property column "name"; duplicate
      // column names collapse into one entry.
      var columnNames = new HashSet<string>(context.Model.DatabaseModel.Properties.Select(p => p.ColumnName), StringComparer.OrdinalIgnoreCase);
      foreach (var columnReference in columnReferences)
      {
        // The column and table checks are independent. For example, "other.foo", where foo is not
        // a property column, yields a column violation and a table violation.
        string columnName = WhereClauseParser.ExtractColumnName(columnReference);
        if (!columnNames.Contains(columnName))
        {
          ReportColumnNameViolation(columnName, whereModel, context);
        }

        // An unqualified reference such as "foo" has no table name, so only the column check
        // applies to it.
        string referencedTableName = WhereClauseParser.ExtractTableName(columnReference);
        // A qualifier is accepted only if it equals the item type's table name, ignoring case.
        if (!string.IsNullOrEmpty(referencedTableName) && !referencedTableName.Equals(tableName, StringComparison.OrdinalIgnoreCase))
        {
          ReportTableNameViolation(referencedTableName, whereModel, context);
        }
      }
    }

    private static void ReportColumnNameViolation(string columnName, WhereAttributeModel whereModel, ItemAnalysisContext context)
    {
      var violation = new Violation("WhereAttribute", string.Format(CultureInfo.InvariantCulture, ArasItemAnalysisResources.ColumnNotReferToItemPropertyViolationFormatMessage, columnName), new ViolationLocation(whereModel.Node));
      context.ReportViolation(violation);
    }

    private static void ReportTableNameViolation(string tableName, WhereAttributeModel whereModel, ItemAnalysisContext context)
    {
      var violation = new Violation("WhereAttribute", string.Format(CultureInfo.InvariantCulture, ArasItemAnalysisResources.TableNameNotReferToItemTypeNameViolationFormatMessage, tableName), new ViolationLocation(whereModel.Node));
      context.ReportViolation(violation);
    }
  }
}
