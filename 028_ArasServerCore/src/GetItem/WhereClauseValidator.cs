using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.Core
{
    /// <summary>
    /// Lets a where clause or an "in" list through as it is when it parses as the condition of one
    /// select (no second statement, no comment, balanced parentheses); anything else is refused.
    /// The values of an "in" list that are neither quoted nor numbers (ids as the query builder
    /// sends them) are quoted first; in the server's own requests, an "in" list that is one
    /// sub-select goes as the code wrote it.
    /// </summary>
    internal class WhereClauseValidator : IWhereClauseValidator
    {
        internal static readonly WhereClauseValidator ServerRequests = new WhereClauseValidator { _passesSubSelect = true };

        private bool _passesSubSelect;

        public string ValidateAndEscapeInCondition(string inCondition)
        {
            string escaped = _passesSubSelect && Regex.IsMatch(inCondition ?? string.Empty, @"^\s*\(\s*SELECT\s", RegexOptions.IgnoreCase) ? inCondition
                : string.Join(",", Regex.Matches(inCondition ?? string.Empty, @"N?'(?:[^']|'')*'|[^,]+").Select(value => value.Value.Trim())
                    .Select(value => Regex.IsMatch(value, @"^(N?'.*'|-?\d+(\.\d+)?)$") ? value : "'" + value.Replace("'", "''") + "'"));
            return Validate("SELECT 1 WHERE 1 IN (" + escaped + ")", escaped);
        }

        public string ValidateAndEscapeWhereClause(string whereClause)
        {
            return Validate("SELECT 1 WHERE " + whereClause, whereClause);
        }

        private static string Validate(string sql, string text)
        {
            var fragment = new TSql160Parser(true).Parse(new StringReader(sql), out var errors) as TSqlScript;
            bool valid = errors.Count == 0 && fragment != null && fragment.Batches.Count == 1
                && fragment.Batches[0].Statements.Count == 1 && fragment.Batches[0].Statements[0] is SelectStatement
                && !fragment.ScriptTokenStream.Any(t => t.TokenType == TSqlTokenType.SingleLineComment || t.TokenType == TSqlTokenType.MultilineComment);
            return valid ? text : throw new InnovatorServerException("The condition '" + text + "' is not allowed.");
        }
    }
}
