/*
 * Looks up which conversion server URL and user should handle a conversion task and returns them,
 * with the database id, as ConversionRequestParameters. It runs the SQL text carried by the
 * action, binds the function protection token and the task id, and reads the URL, USERNAME and ID
 * columns of the result. When the matched server is the built-in default one, its URL can be
 * replaced by a server operating parameter.
 */
using Aras.ConversionFramework.Management;
using Aras.Mediator;
using Aras.Server.Conversion.Abstractions.Internal.Activities.StandardConverter;
using Aras.Server.Conversion.Models;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Conversion.Activities.StandardConverter
{
    internal sealed class AskConversionRequestParametersHandler : IActionHandler<AskConversionRequestParameters, ConversionRequestParameters>
    {
        /// <summary>
        /// Compared case-insensitively with the selected server's ID column to recognise the
        /// default conversion server.
        /// </summary>
        private const string DefaultConversionServerId = "2176FBC55A474640A84B7217BD3DBAF6";

        private readonly IDatabase _database;
        private readonly IServerEnvironment _serverEnvironment;
        private readonly ITokenProtectedFunctionsPublicAPI _tokenProtectedFunctions;


        public AskConversionRequestParametersHandler(
            IDatabase database,
            IServerEnvironment serverEnvironment,
            ITokenProtectedFunctionsPublicAPI tokenProtectedFunctions)
        {
            _database = database;
            _serverEnvironment = serverEnvironment;
            _tokenProtectedFunctions = tokenProtectedFunctions;
        }

        public ConversionRequestParameters Invoke(AskConversionRequestParameters action)
        {
            var requestParameters = new InnovatorDBCommandParameterCollection
            {
                { "@secureToken", InnovatorDataType.String, _tokenProtectedFunctions.FunctionProtectionToken },
                { "@taskID", InnovatorDataType.Id, action.CTask.ID }
            };

            var queryResult = _database.InnDatabase.ExecuteSelectCommand(action.GetConversionServerQuery, requestParameters);
            if (!((InnovatorDataSet)queryResult).HasRows)
            {
                // No row means no conversion server matched the task, so null is returned instead
                // of parameters.
                return null;
            }

            var serverUrl = queryResult.GetValue<string>("URL");
            var userName = queryResult.GetValue<string>("USERNAME");
            var dbName = _database.Id;

            //for combined server and agent-server has a local connection. 
            //The connection relatively new agent has is enough to resolve locating problems.
            if (string.Equals(queryResult.GetValue<string>("ID"), DefaultConversionServerId, System.StringComparison.OrdinalIgnoreCase))
            {
                // The URL read from the database is passed along with the parameter name, so it
                // serves as the fallback for ConversionUrlDefaultConversionServer.
                serverUrl = (string)_serverEnvironment.ServerConfig.GetOperatingParameter("ConversionUrlDefaultConversionServer", serverUrl);
            }

            return new ConversionRequestParameters(serverUrl, userName, dbName);
        }
    }
}
