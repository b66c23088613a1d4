using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.ConfigurableWebServices.Authentication;

/// <summary>
/// Looks an API key up in the database: its cws_ApiKey item (read through the token protected
/// function of CWS_APIKEY) belongs to a web service (source_id) and names its user (key_user) and
/// its scope; the user's password is the one stored for the user. Each answer is null when nothing
/// is found.
/// </summary>
internal sealed class ApiKeyLookupHandler :
    IActionHandler<GetUsernameByApiKey, string>,
    IActionHandler<GetUserPassword, string>,
    IActionHandler<GetScopeByApiKey, string>
{
    private readonly IDatabase _database;
    private readonly ITokenProtectedFunctions _tokenProtectedFunctions;

    public ApiKeyLookupHandler(IDatabase database, ITokenProtectedFunctions tokenProtectedFunctions)
    {
        _database = database;
        _tokenProtectedFunctions = tokenProtectedFunctions;
    }

    public string Invoke(GetUsernameByApiKey action) => SelectValue(
        @"SELECT IUser.[LOGIN_NAME]
FROM [innovator].[USER] IUser
JOIN [tokenprotected].[CWS_APIKEY](@token) ApiKey ON IUser.[ID] = ApiKey.[KEY_USER]
JOIN [innovator].[CWS_WEBSERVICE] WebService ON WebService.[ID] = ApiKey.[SOURCE_ID]
WHERE ApiKey.[APIKEY] = @apiKey AND WebService.[ENDPOINT_NAME] = @webServiceName",
        new InnovatorDBCommandParameterCollection
        {
            { "@token", InnovatorDataType.String, _tokenProtectedFunctions.FunctionProtectionToken },
            { "@apiKey", InnovatorDataType.String, action.ApiKey },
            { "@webServiceName", InnovatorDataType.String, action.WebServiceName },
        });

    public string Invoke(GetUserPassword action) => SelectValue(
        "SELECT [PASSWORD] FROM [innovator].[USER] WHERE [LOGIN_NAME] = @userName",
        new InnovatorDBCommandParameterCollection { { "@userName", InnovatorDataType.String, action.UserName } });

    public string Invoke(GetScopeByApiKey action) => SelectValue(
        "SELECT [SCOPE] FROM [tokenprotected].[CWS_APIKEY](@token) WHERE [APIKEY] = @apiKey",
        new InnovatorDBCommandParameterCollection
        {
            { "@token", InnovatorDataType.String, _tokenProtectedFunctions.FunctionProtectionToken },
            { "@apiKey", InnovatorDataType.String, action.ApiKey },
        });

    private string SelectValue(string sql, InnovatorDBCommandParameterCollection parameters)
    {
        using (InnovatorDataSet dataSet = _database.InnDatabase.ExecuteSelectCommand(sql, parameters))
        {
            return dataSet.Eof ? null : dataSet[0, null]?.ToString();
        }
    }
}
