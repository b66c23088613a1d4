/*
 * Loads one identity list's stored info row by id. Ask validates the request, builds the SELECT
 * with table hints in SqlQuery and binds the id through SqlParameters. ToIdentityListInfo then
 * maps the first row; a missing row yields a Response holding null.
 */
using System;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.Application.IdentityList.Get
{
    internal class Query : IQuery<Request, Response>
    {
        private const string IdentityListId = "@IdentityListId";

        private readonly IDatabase _database;
        private readonly Validate _validate;

        public Query(IDatabase database, Validate validate)
        {
            _database = database;
            _validate = validate;
        }

        public virtual Response Ask(Request request)
        {
            _validate.Ask(request);

            return new Response(ToIdentityListInfo(
                _database.InnDatabase
                    .ExecuteSelectCommand(SqlQuery(), SqlParameters(request))));
        }

        private string SqlQuery()
        {
            // The hint text comes from the database layer. When it is empty the clause is just
            // FORCESEEK; otherwise it becomes FORCESEEK, a comma, then the hint.
            var isolationLevelSqlHint = _database.InnDatabase.GetIsolationLevelSqlHintsForCacheQueries(false);
            var tableHints = $"FORCESEEK{(string.IsNullOrEmpty(isolationLevelSqlHint) ? string.Empty : $", {isolationLevelSqlHint}")}";

            return $@"SELECT {Constants.IdentityListIdCol}, {Constants.LastActivityTimeCol}, {Constants.IdentityListCol}
FROM {Constants.ApplicationSchema}.{Constants.IdentityListInfoTableRaw} WITH ({tableHints})
WHERE {Constants.IdentityListIdCol} = {IdentityListId}";
        }

        /// <summary>
        /// The id is bound as a typed parameter rather than placed in the SQL text.
        /// </summary>
        private static InnovatorDBCommandParameterCollection SqlParameters(Request request)
        {
            return new InnovatorDBCommandParameterCollection()
            {
                { IdentityListId, InnovatorDataType.String, request.IdentityListId }
            };
        }

        private static IdentityListInfo ToIdentityListInfo(IInnovatorDataSet dataSet)
        {
            IdentityListInfo result = null;

            // Eof on the first read means no row matched. Only the first row is ever mapped.
            if (!dataSet.Eof)
            {
                result = new IdentityListInfo
                {
                    IdentityListId = dataSet.GetValue<string>(Constants.IdentityListIdCol),
                    LastActivityTime = dataSet.GetValue<DateTime>(Constants.LastActivityTimeCol),
                    IdentityList = dataSet.GetValue<string>(Constants.IdentityListCol)
                };
            }

            return result;
        }
    }
}
