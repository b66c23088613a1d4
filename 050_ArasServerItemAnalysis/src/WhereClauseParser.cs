using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Aras.Server.ItemAnalysis.Analyzers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.ItemAnalysis
{
    /// <summary>
    /// Implements logic for parsing and analyzing where clause attribute of item.
    /// </summary>
    internal class WhereClauseParser
    {
        #region Constructors

        internal WhereClauseParser()
        {
            // True sets quoted identifiers on, so double-quoted text parses as identifiers rather
            // than strings.
            Parser = new TSql100Parser(true);
        }

        #endregion

        /// <summary>
        /// Wraps the clause in a fixed SELECT so the parser accepts it; returns null and sets
        /// errors when parsing fails.
        /// </summary>
        internal WhereClause ParseWhereClause(string whereClauseSql, out IList<ParseError> errors)
        {
            TSqlFragment result;

            using (StringReader sr = new StringReader(SqlCommandPrefix + whereClauseSql))
            {
                // Text after the prefix can also close the WHERE and start more statements; only
                // the first statement is read below.
                result = Parser.Parse(sr, out errors);                    

                if (errors.Any())
                {
                    return null;
                }
            }

            // With no errors the prefix guarantees the first statement is a SELECT over a query
            // specification, so these casts hold.
            TSqlFragment selectStatement = ((TSqlScript)result).Batches.First()
                .Statements.First();

            SelectStatement statement = (SelectStatement)selectStatement;

            QuerySpecification querySpecification = (QuerySpecification)statement.QueryExpression;

            return querySpecification.WhereClause;
        }


        internal static ICollection<ColumnReferenceExpression> FindColumnReferences(TSqlFragment fragment )
        {
            var visitor = new ColumnReferenceVisitor();
            fragment.Accept(visitor);

            return visitor.ColumnReferences;
        }

        /// <summary>
        /// Returns last identifier in column reference .
        /// </summary>
        /// <param name="columnReference"></param>
        /// <returns></returns>
        internal static string ExtractColumnName(ColumnReferenceExpression columnReference)
        {
            // Example: for u.[login_name] this returns login_name.
            return columnReference.MultiPartIdentifier.Identifiers.Last().Value;
        }

        /// <summary>
        /// Returns table name in column reference or does not have a table name returns empty string.
        /// </summary>
        /// <param name="columnReference"></param>
        /// <returns></returns>
        internal static string ExtractTableName(ColumnReferenceExpression columnReference)
        {
            // Example: dbo.u.name gives u; a bare name gives empty.
            IList<Identifier> identifiers = columnReference.MultiPartIdentifier.Identifiers;

            if (identifiers.Count <= 1)
            {
                return string.Empty;
            }

            return identifiers[identifiers.Count - 2].Value;
        }


        /// <summary>
        /// Returns fully qualified column names which are referenced in provided WHERE clause.
        /// </summary>
        /// <param name="whereClause">Parsed query where clause</param>
        /// <param name="doThrowException">Throw exception on any parse error</param>
        /// <returns></returns>
        internal IEnumerable<string> GetColumnNamesFromWhereClause(string whereClause, bool doThrowException)
        {
            List<string> columnNames = new List<string>();
            // When parsing fails wc is null, so the error check must come before
            // FindColumnReferences.
            WhereClause wc = ParseWhereClause(whereClause, out var parseErrors);

            if (parseErrors.Any())
            {
                if (doThrowException)
                {
                    throw new System.InvalidOperationException(ComposeParseErrorMessage(parseErrors));
                }

                // Without throwing, a failed parse returns an empty list, indistinguishable from a
                // clause with no columns.
                return columnNames;
            }

            IEnumerable<ColumnReferenceExpression> columnReferences = FindColumnReferences(wc);

            foreach (var columnReference in columnReferences)
            {
                string columnName = ExtractColumnName(columnReference);

                // Names are compared ordinally, so Name and name are both kept; the table part is
                // dropped, so a.id and b.id give one entry.
                if (!columnNames.Contains(columnName))
                {
                    columnNames.Add(columnName);
                }
            }

            return columnNames;
        }

        internal static string ComposeParseErrorMessage(IList<ParseError> errors)
        {
            // Verbatim string, so the header shows a literal backslash-r-backslash-n; only the
            // joined messages get real line breaks.
            return string.Format(CultureInfo.InvariantCulture, @"Parse error occurred during analyze where attribute:\r\n {0}",  string.Join("\r\n", errors.Select(e => e.Message)));
        }

        #region Private methods

        protected readonly TSqlParser Parser;

        // SQL command with predefined prefix was created only for validating SQL representation of WHERE clause.
        // Check 'SelectStatement' initialization in method ParseWhereClause() and see SelectStatement definition
        //  in http://www.dedataonline.com/TechOptics/Pages/DBSI---Help---Syntax-Rules.aspx.
        // '[USER]' table was chosen because it is one of the most predictable table in Innovator.
        private const string SqlCommandPrefix = @"SELECT * FROM [USER] WHERE ";

        #endregion
    }
}
