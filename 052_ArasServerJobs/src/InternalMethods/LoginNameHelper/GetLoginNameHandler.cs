/*
 * Mediator handler that looks up a user's login name by user id through the Innovator item API,
 * requesting only login_name. A failed query throws InnovatorServerException carrying the returned
 * item's text.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Jobs.InternalMethods.LoginNameHelper;

internal sealed class GetLoginNameHandler : IActionHandler<GetLoginName, string>
{
    private readonly Innovator _innovator;
    
    public GetLoginNameHandler(IServerConnection serverConnection)
    {
        _innovator = new Innovator(serverConnection);
    }
    
    public string Invoke(GetLoginName action)
    {
        Item loginItem = _innovator.newItem("User", "get");
        loginItem.setProperty("id", action.UserId);
        loginItem.setAttribute("select", "login_name");
        // apply returns the server's result item, which replaces the request item.
        loginItem = loginItem.apply();
        if (loginItem.isError())
        {
            throw new InnovatorServerException(loginItem.ToString());
        }
        return loginItem.getProperty("login_name");
    }
}
