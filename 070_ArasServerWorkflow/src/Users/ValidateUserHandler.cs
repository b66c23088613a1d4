/*
 * Checks a hashed password or hashed e-signature for the logged-on user by running one of two
 * stored procedures. The mode picks the procedure and the name of the parameter that carries the
 * incoming value. The user id and an access token are supplied from injected services, not from
 * the action. The result is true when the procedure returns at least one row.
 */
using System;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Users;
using System.Data;
using System.Data.Common;

namespace Aras.Server.Workflow.Users
{
    internal sealed class ValidateUserHandler : IActionHandler<ValidateUser, bool>
    {
        private readonly IDatabase _database;
        private readonly ITokenProtectedFunctions _tokenProtectedFunctions;
        private readonly ILogonUserInfo _logonUserInfo;

        public ValidateUserHandler(
            IDatabase database,
            ITokenProtectedFunctions tokenProtectedFunctions,
            ILogonUserInfo logonUserInfo)
        {
            _database = database;
            _tokenProtectedFunctions = tokenProtectedFunctions;
            _logonUserInfo = logonUserInfo;
        }

        public bool Invoke(ValidateUser action)
        {
            const string Password = "password";
            const string ESignature = "esignature";

            string mode = action.Mode;

            InnovatorDatabase innDatabase = _database.InnDatabase;
            string incomingParameterName;
            string storedProcedureName;
            // The comparison is ordinal and case-sensitive, so only "password" or "esignature" in
            // exact lowercase are accepted.
            if (String.Equals(mode, Password, StringComparison.Ordinal))
            {
                incomingParameterName = "@hashedPassword";
                storedProcedureName = "ValidateUserByUserIdAndHashedPassword";
            }
            else if (String.Equals(mode, ESignature, StringComparison.Ordinal))
            {
                incomingParameterName = "@hashedESignature";
                storedProcedureName = "ValidateUserByUserIdAndHashedESignature";
            }
            else
            {
                // Any other mode, including null, throws before the database is touched.
                throw new InvalidUserValidationModeException("invalid mode: " + mode);
            }
             
            // The incoming hash is bound under the parameter name chosen above, so it matches the
            // procedure selected for that mode.
            InnovatorDBCommandParameterCollection parameters = 
                new InnovatorDBCommandParameterCollection
                {
                    { "@accessToken", InnovatorDataType.String, _tokenProtectedFunctions.FunctionProtectionToken },
                    { "@logonEnabled", InnovatorDataType.Boolean, "1" },
                    { "@userId", InnovatorDataType.String, _logonUserInfo.ArasUserId },
                    { incomingParameterName, InnovatorDataType.String, action.Incoming }
                };

            // The procedure name is quoted by the database layer, because it is used as the
            // command text.
            string sqlQuery = innDatabase.QuoteName(storedProcedureName);

            // The command is disposed after execution. The method returns true exactly when the
            // select is not at Eof, which means one or more rows came back.
            using (DbCommand command = innDatabase.CreateCommand(sqlQuery, parameters))
            {
                command.CommandType = CommandType.StoredProcedure;
                return InnovatorDatabase.ExecuteSelectCommand(command).Eof == false;
            }
        }
    }
}
