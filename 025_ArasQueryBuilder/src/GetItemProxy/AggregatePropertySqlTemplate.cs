/*
 * Holds an aggregate SQL template wrapped in START and END comment markers and fills it with
 * string.Format: {0} table clause, {1} where clause and, unless the child table is ignored, {2}
 * child alias. The markers let ReplaceChildTableNameWithAlias track how deeply text is nested
 * inside subqueries from other aggregates. The child table name is then replaced only in text
 * outside every marked block.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Aras.QueryBuilder.GetItemProxy
{
    internal class AggregatePropertySqlTemplate
    {
        /// <summary>
        /// The markers are SQL comments, so they leave the query's meaning unchanged while still
        /// being findable as plain text.
        /// </summary>
        private const string Prefix = @"/*QueryBuilder Aggregate START*/";
        private const string Suffix = @"/*QueryBuilder Aggregate END*/";

        private readonly string _body;
        private readonly bool _isChildTableIgnored;
        
        internal AggregatePropertySqlTemplate(string body, bool isChildTableIgnored)
        {
            _body = Prefix + body + Suffix;
            _isChildTableIgnored = isChildTableIgnored;
        }

        internal string Format(string tableClause, string whereClause, string childTableAlias)
        {
            if (_isChildTableIgnored)
            {
                // With isChildTableIgnored true, no third argument is passed, so a body that still
                // contains {2} makes string.Format throw FormatException.
                return string.Format(CultureInfo.InvariantCulture, _body, tableClause, whereClause);
            }
            return string.Format(CultureInfo.InvariantCulture, _body, tableClause, whereClause, childTableAlias);
        }

        internal static string ReplaceChildTableNameWithAlias(string whereClause, string childTableNameQuoted, string childTableAlias)
        {
            // Depth counter: it rises at each START marker and falls at each END marker, and text
            // is rewritten only while it is zero. For "T.a=1 AND START(...T...)END AND T.b=2", the
            // first piece "T.a=1 AND " is rewritten, the piece "START(...T...)" is kept, and "END
            // AND T.b=2" is rewritten.
            int recursiveSelectCount = 0;
            int startFrom = -1;

            var stringBuilder = new StringBuilder();

            do
            {
                // Searching from startFrom+1 skips the marker at startFrom itself; on the first
                // pass startFrom is -1, so the search starts at 0.
                int prefixIndex = whereClause.IndexOf(Prefix, startFrom+1, StringComparison.OrdinalIgnoreCase);
                int suffixIndex = whereClause.IndexOf(Suffix, startFrom+1, StringComparison.OrdinalIgnoreCase);

                if (startFrom == -1)
                {
                    startFrom = 0;
                }

                // When only one kind of marker is still ahead, Math.Min returns -1, so the other
                // index is used instead.
                var minIndex = Math.Min(prefixIndex, suffixIndex);
                
                if (minIndex == -1 && prefixIndex != suffixIndex)
                {
                    minIndex = prefixIndex != -1 ? prefixIndex : suffixIndex;
                }

                string whereClauseSubPart = minIndex > -1 ? whereClause.Substring(startFrom, minIndex - startFrom) : whereClause.Substring(startFrom);

                if (recursiveSelectCount == 0)
                {
                    whereClauseSubPart = ReplaceChildTableNameWithAliasPortion(whereClauseSubPart, childTableNameQuoted, childTableAlias);
                }

                stringBuilder.Append(whereClauseSubPart);

                if (minIndex > -1)
                {
                    startFrom = minIndex;
                }
                else
                {
                    startFrom = whereClause.Length; // Finish the iteration
                }

                // Depth is updated after appending, so the piece beginning with a START marker is
                // still judged at the outer depth, and the piece beginning with an END marker is
                // judged at the restored depth.
                if (minIndex == prefixIndex && minIndex != -1)
                {
                    recursiveSelectCount++;
                }
                if (minIndex == suffixIndex && minIndex != -1)
                {
                    recursiveSelectCount--;
                }
            } while (startFrom < whereClause.Length);

            return stringBuilder.ToString();
        }

        private static string ReplaceChildTableNameWithAliasPortion(string whereClausePortion, string childTableNameQuoted, string childTableAlias)
        {
            // Regex.Escape makes the quoting characters of the table name literal; matching
            // ignores case.
            whereClausePortion = Regex.Replace(whereClausePortion, Regex.Escape(childTableNameQuoted), childTableAlias, RegexOptions.IgnoreCase);

            return whereClausePortion;
        }
    }
}
