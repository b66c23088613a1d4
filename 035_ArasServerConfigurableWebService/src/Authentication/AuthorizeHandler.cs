using Aras.ConfigurableWebServices.Authentication;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Server.ConfigurableWebServices.Authentication;

/// <summary>
/// A web service request is authorized by the access token that the token validation accepted,
/// else by an API key in its headers: the key names its database and opens only its own web
/// service, as the key's user. Either way the request's database is opened, and for a request
/// that goes on its session's i18n context is set and its user signed in.
/// </summary>
internal sealed class AuthorizeHandler : IActionHandler<Authorize, bool>
{
    private readonly IActionProcessor _actionProcessor;
    private readonly IDatabase _database;
    private readonly IInnovatorContext _innovatorContext;
    private readonly IDatabaseInitializer _databaseInitializer;

    public AuthorizeHandler(IActionProcessor actionProcessor, IDatabase database, IInnovatorContext innovatorContext, IDatabaseInitializer databaseInitializer)
    {
        _actionProcessor = actionProcessor;
        _database = database;
        _innovatorContext = innovatorContext;
        _databaseInitializer = databaseInitializer;
    }

    public bool Invoke(Authorize action)
    {
        HttpContext httpContext = action.HttpContext;
        if (_innovatorContext.TokenValidationInfo != null)
        {
            // The token names the database.
            _database.InitDataBase(_innovatorContext);
            InitializeI18nContext(httpContext);
            _actionProcessor.Process(new Authenticate(
                httpContext,
                new List<GetAuthenticateInfo.Action> { authenticate => new GetBearerTokenAuthenticateInfo(authenticate.HttpContext, null) }));
            return true;
        }

        string apiKeySource = _actionProcessor.Process(new GetApiKeySourceFromHeaders(httpContext.Request.Headers));
        ApiKey apiKey = ApiKey.TryParse(apiKeySource);
        if (apiKey == null)
        {
            return false;
        }

        _database.InitDataBase(_innovatorContext, apiKey.Database);
        // The keys are read through their token protected function, which the initialisation makes.
        _databaseInitializer.Initialize(_database.Id);
        var authenticateInfo = new ApiKeyAuthenticateInfo(
            _actionProcessor,
            new GetUsernameByApiKey(apiKeySource, _actionProcessor.Process(new GetWebServiceName(httpContext))),
            new GetScopeByApiKey(apiKeySource));
        // No user: the key is not one of this web service's keys.
        if (authenticateInfo.UserName == null)
        {
            return false;
        }

        InitializeI18nContext(httpContext);
        _actionProcessor.Process(new AuthenticateAction(authenticateInfo, new PerformAuthenticationOptions()));
        return true;
    }

    private static void InitializeI18nContext(HttpContext httpContext) =>
        httpContext.RequestServices.GetRequiredService<ISessionI18nContextInitializer>().Initialize();
}
