/*
 * Fetches one User item by the id in the action through a server-side Innovator, asking only for
 * email, first_name and last_name, and returns the applied result item.
 */
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    internal sealed class FindFromUserHandler : IActionHandler<FindFromUser, Item>
    {
        private readonly Innovator _innovator;

        public FindFromUserHandler(IServerConnection serverConnection)
        {
            _innovator = new Innovator(serverConnection);
        }

        public Item Invoke(FindFromUser action)
        {
            var userId = action.UserId;
            var itmUsr = _innovator.newItem("User", "get");
            itmUsr.setAttribute("select", "email,first_name,last_name");
            itmUsr.setAttribute("id", userId);
            return itmUsr.apply();
        }
    }
}
