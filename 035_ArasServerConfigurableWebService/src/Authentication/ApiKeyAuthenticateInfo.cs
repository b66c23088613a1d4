/*
 * Supplies API-key client credentials by asking an action processor for the user name, password
 * and scope only when they are read. Each getter checks the base property first and, only while it
 * is null, runs its action and assigns the result back to the base.
 */
using Aras.Mediator;
using Aras.Server.Core.Authentication;

namespace Aras.Server.ConfigurableWebServices.Authentication;

/// <summary>
/// Client authentication type of API Key.
/// </summary>
internal class ApiKeyAuthenticateInfo : BaseAuthenticateInfo
{
    private readonly IActionProcessor _actionProcessor;
    private readonly IAction<string> _getUsername;
    private readonly IAction<string> _getScope;

    public ApiKeyAuthenticateInfo(
        IActionProcessor actionProcessor,
        IAction<string> getUsername,
        IAction<string> getScope)
        : base(null, null, null)
    {
        _actionProcessor = actionProcessor;
        _getUsername = getUsername;
        _getScope = getScope;
    }
    
    public override string UserName => base.UserName ??= _actionProcessor.Process(_getUsername);
    
    /// <summary>
    /// Passing UserName rather than the base value makes the user name resolve before the password
    /// lookup runs.
    /// </summary>
    public override string UserPassword => base.UserPassword ??= _actionProcessor.Process(
        new GetUserPassword(UserName));
    
    public override string Scope => base.Scope ??= _actionProcessor.Process(_getScope);
}
