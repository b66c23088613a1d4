/*
 * Handles the GetIdentityList action by handing its input and output XML documents to the injected
 * permissions service's GetIdentityList; the handler adds no logic of its own.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.SoapActions
{
    internal sealed class GetIdentityListHandler : IActionHandler<GetIdentityList>
    {
        private readonly IPermissions _permissions;

        public GetIdentityListHandler(IPermissions permissions)
        {
            _permissions = permissions;
        }

        public void Invoke(GetIdentityList action)
        {
            _permissions.GetIdentityList(action.InDom, action.OutDom);
        }
    }
}
