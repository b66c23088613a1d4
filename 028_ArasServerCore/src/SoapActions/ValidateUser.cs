using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.SoapActions;

/// <summary>
/// The login of a client: the logged-on user's id, type, login name, database and session
/// context (the object model's Login sends it).
/// </summary>
[SoapAction("ValidateUser")]
internal sealed record ValidateUser(XmlDocument InDom, XmlDocument OutDom) : IAction;

/// <summary>Ends the client's session (&lt;logoff skip_unlock="1"/&gt;).</summary>
[SoapAction("Logoff")]
internal sealed record Logoff(XmlDocument InDom, XmlDocument OutDom) : IAction;

internal sealed class ValidateUserHandler : IActionHandler<ValidateUser>
{
    private readonly IPermissions _permissions;

    public ValidateUserHandler(IPermissions permissions)
    {
        _permissions = permissions;
    }

    public void Invoke(ValidateUser action)
    {
        _permissions.ValidateUser(action.InDom, action.OutDom);
    }
}

internal sealed class LogoffHandler : IActionHandler<Logoff>
{
    private readonly ILogoffModule _logoffModule;

    public LogoffHandler(ILogoffModule logoffModule)
    {
        _logoffModule = logoffModule;
    }

    public void Invoke(Logoff action)
    {
        _logoffModule.Logoff();
        Soap.SetResult(action.OutDom, "OK");
    }
}
