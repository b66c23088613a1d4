/*
 * Selects, for each user matching an id criteria, the user id, first and last name, identity id,
 * email and three LORRELIN notification flags. An ItemCriteria built from the action's column name
 * and id list supplies the core WHERE condition. An optional extra condition is placed before it,
 * joined with AND.
 */
using System.Globalization;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lorrelin.Abstractions.Internal;

namespace Aras.Server.Lorrelin
{
    internal sealed class GetUserInfoDataSetHandler : IActionHandler<GetUserInfoDataSet, IInnovatorDataSet>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IDatabase _database;
        /// <summary>
        /// The {0} slot takes the WHERE condition. Inner joins drop users lacking an alias,
        /// preference or LORRELIN preference row. Rows are ordered by user id.
        /// </summary>
        private const string QueryUserInfo = @"
		SELECT u.id as [user_id], u.first_name, u.last_name, iden.id as [iden_id], u.email, lorrelin_pref.enable_email_digest_notification, lorrelin_pref.enable_immediate_notifications, lorrelin_pref.enable_in_app_notifications
		FROM innovator.[USER] u
		INNER JOIN innovator.[ALIAS] a ON a.source_id = u.id
		INNER JOIN innovator.[IDENTITY] iden ON iden.id = a.related_id
		INNER JOIN innovator.[PREFERENCE] pref ON pref.identity_id = iden.id
		INNER JOIN innovator.[LORRELIN_PREFERENCES] lorrelin_pref ON lorrelin_pref.source_id = pref.id
		WHERE {0} ORDER BY u.[ID]";

        public GetUserInfoDataSetHandler(IDatabase database, IErrorLookup errorLookup)
        {
            _database = database;
            _errorLookup = errorLookup;
        }

        public IInnovatorDataSet Invoke(GetUserInfoDataSet action)
        {
            // The criteria object is added to the parameter collection, and its SqlClause text is
            // placed in the query, so the two must go together.
            ItemCriteria satisfiesCriteria = new ItemCriteria(_errorLookup, action.columnName, action.idlist);
            string additionalWhereClause = action.additionalWhereClause;
            var parameters = new InnovatorDBCommandParameterCollection();
            parameters.Add(satisfiesCriteria);

            // Example: extra condition "u.logon_enabled = '1'" gives "u.logon_enabled = '1' AND "
            // followed by the criteria clause. With a null or empty extra condition, only the
            // criteria clause is used. The extra condition is inserted into the SQL as raw text.
            string queryEnding = string.IsNullOrEmpty(additionalWhereClause) ? satisfiesCriteria.SqlClause : additionalWhereClause + " AND " + satisfiesCriteria.SqlClause;
            // Invariant culture keeps the formatted query text the same on every server locale.
            return _database.InnDatabase.ExecuteSelectCommand(string.Format(CultureInfo.InvariantCulture, QueryUserInfo, queryEnding), parameters);
        }
    }
}
