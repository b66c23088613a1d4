/*
 * Inserts an identity list record and its member rows in one SQL batch, but only when no record
 * with that list id exists yet. Execute runs the batch through the database's
 * separate-connection-pool call, binds the three request values as named parameters, and returns
 * the affected row count.
 */
using System;
using System.Collections.Generic;

using Aras.Server.Core;

namespace Aras.Server.Core.Application.IdentityList.CreateIfNotExists
{
    internal class Command : ICommand<Request, Response>
    {
        /// <summary>
        /// These parameter names must match the @ placeholders in SqlQuery exactly.
        /// </summary>
        private const string IdentityListId = "@IdentityListId";
        private const string LastActivityTime = "@LastActivityTime";
        private const string IdentityList = "@IdentityList";

        private readonly IDatabase _database;

        public Command(IDatabase database)
        {
            _database = database;
        }

        public virtual Response Execute(Request request)
        {
            // The lambda below writes this captured variable; it stays 0 if the lambda never runs.
            int numberOfRowsUpdated = 0;
            _database.InnDatabase.ExecuteAsRegularInSeparateConnectionPool(() =>
            {
                numberOfRowsUpdated = _database.InnDatabase.ExecuteSQL(SqlQuery, SqlParameters(request));
            });
            return new Response(numberOfRowsUpdated);
        }

        /// <summary>
        /// Generates sql parameters
        /// </summary>
        /// <param name="request">user request object</param>
        /// <returns>List of SQL parameters</returns>
        private static InnovatorDBCommandParameterCollection SqlParameters(Request request)
        {
            return new InnovatorDBCommandParameterCollection()
            {
                { IdentityListId, InnovatorDataType.String,request.IdentityListInfo.IdentityListId },
                { LastActivityTime, InnovatorDataType.Date,request.IdentityListInfo.LastActivityTime },
                { IdentityList, InnovatorDataType.Text, request.IdentityListInfo.IdentityList }
            };
        }

        /// <summary>
        /// XLOCK with HOLDLOCK keeps the existence check locked until the inserts finish, so two
        /// callers with the same id cannot both insert. The second insert expands the IdentityList
        /// text into one row per ID through GenerateTableOfIDs.
        /// </summary>
        private static string SqlQuery { get; } = "IF NOT EXISTS \r\n" +
            "\t(SELECT * FROM application.IDENTITY_LIST_INFO WITH (XLOCK, HOLDLOCK, FORCESEEK)\r\n" +
            "\tWHERE IDENTITY_LIST_ID = @IdentityListId)\r\n" +
            "BEGIN\r\n" +
            "\tINSERT application.IDENTITY_LIST_INFO (IDENTITY_LIST_ID, LAST_ACTIVITY_TIME, IDENTITY_LIST)\r\n" +
            "\tVALUES (@IdentityListId, @LastActivityTime, @IdentityList);\r\n" +
            "\r\n" +
            "\tINSERT INTO application.IDENTITY_LIST \r\n" +
            "\tSELECT @IdentityListId, ID FROM innovator.GenerateTableOfIDs(@IdentityList)\r\n" +
            "END";
    }
}
