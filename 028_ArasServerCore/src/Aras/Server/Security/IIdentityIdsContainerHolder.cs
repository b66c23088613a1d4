/*
 * Keeps one identity ids container: Hold stores it and Container exposes it.
 */
using Aras.Server.Core.Application.IdentityList;

namespace Aras.Server.Security
{
    internal interface IIdentityIdsContainerHolder
    {
        IIdentityIdsContainer Container { get; }

        void Hold(IIdentityIdsContainer identityListManager);
    }
}
