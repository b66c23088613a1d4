/*
 * Moves an identity list's last-activity time forward in the database and reads back the stored
 * values. Execute builds a two-statement SQL batch (a conditional UPDATE, then a SELECT), binds
 * the list id and new time as parameters, and runs it through a separate connection pool. The row
 * read back becomes a new IdentityListInfo, or null when no row has that id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Aras.Server.Core;

namespace Aras.Server.Core.Application.IdentityList.LastActivityTime.TryUpdate
{
    internal class Command : ICommand<Request, Response>
    {
        private const string IdentityListId = @"@IdentityListId";
        private const string NewLastActivityTime = @"@NewLastActivityTime";

        private readonly IDatabase _database;

        public Command(IDatabase database)
        {
            _database = database;
        }
        public virtual Response Execute(Request request)
        {
            string sqlQuery = GetSqlQuery(request);
            Aras.Server.Core.Abstractions.Internal.IInnovatorDataSet ds = null;
            // The lambda assigns ds, so the result exists only after the pool wrapper has run the
            // callback.
            _database.InnDatabase.ExecuteAsRegularInSeparateConnectionPool(
                    () => ds = _database.InnDatabase.ExecuteSelectCommand(sqlQuery, SqlParameters(request))
                );

            return new Response(ToIdentityListInfo(request, ds));
        }

        private static InnovatorDBCommandParameterCollection SqlParameters(Request request)
        {
            return new InnovatorDBCommandParameterCollection
            {
                {IdentityListId, InnovatorDataType.String, request.IdentityListInfo.IdentityListId},
                {NewLastActivityTime, InnovatorDataType.Date, request.IdentityListInfo.LastActivityTime},
            };
        }

        private static IdentityListInfo ToIdentityListInfo(Request request, Aras.Server.Core.Abstractions.Internal.IInnovatorDataSet ds)
        {
            IdentityListInfo identityListInfo = null;
            // Eof means no row matched the id, and the Response then carries null.
            if (!ds.Eof)
            {
                identityListInfo = new IdentityListInfo
                {
                    IdentityListId = request.IdentityListInfo.IdentityListId,
                    LastActivityTime = ds.GetValue<DateTime>("LAST_ACTIVITY_TIME"),
                    IdentityList = request.IncludeIdentityListToSelect ? ds.GetValue<string>("IDENTITY_LIST") : request.IdentityListInfo.IdentityList,
                };
            }
            return identityListInfo;
        }

        private static string GetSqlQuery(Request request)
        {
            List<string> selectFieldList = new List<string> { "LAST_ACTIVITY_TIME" };
            // With the flag set, the query begins "SELECT LAST_ACTIVITY_TIME, IDENTITY_LIST".
            if (request.IncludeIdentityListToSelect)
            {
                selectFieldList.Add("IDENTITY_LIST");
            }

            string selectFieldListJoined = string.Join(", ", selectFieldList);
            return string.Format(CultureInfo.InvariantCulture, SqlQueryTemplate, selectFieldListJoined);
        }

        /// <summary>
        /// The &lt;= guard never moves the time backwards: an older time leaves the row as it is,
        /// and the SELECT then returns the later stored time. {0} is the only format slot, because
        /// the parameter names are filled in when this property is initialized.
        /// </summary>
        private static string SqlQueryTemplate { get; } = "UPDATE IdentityListInfo\r\n" +
            $"SET LAST_ACTIVITY_TIME = {NewLastActivityTime}\r\n" +
            "FROM application.IDENTITY_LIST_INFO AS IdentityListInfo WITH (FORCESEEK)\r\n" +
            "WHERE\r\n" +
            $"\tIDENTITY_LIST_ID = {IdentityListId}\r\n" +
            $"\tAND LAST_ACTIVITY_TIME <= {NewLastActivityTime};\r\n" +
            "\r\n" +
            "SELECT {0}\r\n" +
            "FROM application.IDENTITY_LIST_INFO WITH (FORCESEEK)\r\n" +
            $"WHERE IDENTITY_LIST_ID = {IdentityListId}";
    }
}
