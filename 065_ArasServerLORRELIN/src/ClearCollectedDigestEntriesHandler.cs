/*
 * Keeps only the rows of SSVCEMAILDIGESTENTRY whose ids are in the action's failed-message list
 * and removes every other row. It copies the kept rows to an intermediate table, truncates the
 * original table and copies the rows back in one SQL batch.
 */
using System.Globalization;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.LORRELIN
{
    internal sealed class ClearCollectedDigestEntriesHandler : IActionHandler<ClearCollectedDigestEntries>
    {
        /// <summary>
        /// The leading drop removes an intermediate table left over from an earlier run, because
        /// SELECT INTO fails when the target table already exists.
        /// </summary>
        private const string QueryClearCollectedDigestEntries = @"
IF OBJECT_ID('[innovator].[SSVCEMAILDIGESTENTRY_INTERMEDIATE]', 'U') IS NOT NULL
    DROP TABLE [innovator].[SSVCEMAILDIGESTENTRY_INTERMEDIATE];

SELECT * INTO [innovator].[SSVCEMAILDIGESTENTRY_INTERMEDIATE] 
FROM [innovator].[SSVCEMAILDIGESTENTRY]
WHERE {0}

TRUNCATE TABLE [innovator].[SSVCEMAILDIGESTENTRY]

INSERT INTO [innovator].[SSVCEMAILDIGESTENTRY]
SELECT * FROM [innovator].[SSVCEMAILDIGESTENTRY_INTERMEDIATE]

DROP TABLE [innovator].[SSVCEMAILDIGESTENTRY_INTERMEDIATE];";

        public void Invoke(ClearCollectedDigestEntries action)
        {
            var failedMessagesIds = action.FailedMessagesIds;
            var db = action.Db;
            var errorLookup = action.ErrorLookup;

            // With no failed ids the clause 1=0 matches no row, so nothing is copied and the
            // truncate empties the table.
            var whereClause = "1=0";
            var parameters = new InnovatorDBCommandParameterCollection();
            if (failedMessagesIds.Count > 0)
            {
                var criteria = new ItemCriteria(errorLookup, "id", failedMessagesIds);
                parameters.Add(criteria);
                whereClause = criteria.SqlClause;
            }

            // {0} receives either 1=0 or the criteria's SQL clause, whose values travel in the
            // parameters added above.
            var query = string.Format(CultureInfo.InvariantCulture, QueryClearCollectedDigestEntries, whereClause);
            db.ExecuteSQL(query, parameters);
        }
    }
}
