/*
 * Resolves the user id for an in-basket request. The userID element of the request wins, and when
 * it is missing or empty the id of the logged-on user is returned instead.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Users;

namespace Aras.Server.Workflow.InBasket.Users
{
    internal sealed class GetUserIdHandler : IActionHandler<GetUserId, string>
    {
        private readonly ILogonUserInfo _logonUserInfo;

        public GetUserIdHandler(ILogonUserInfo logonUserInfo)
        {
            _logonUserInfo = logonUserInfo;
        }

        public string Invoke(GetUserId action)
        {
            var value = BaseXml.GetNodeElement(action.InDom, "userID");

            if (string.IsNullOrEmpty(value))
            {
                value = _logonUserInfo.ArasUserId;
            }

            return value;
        }
    }
}
