/*
 * Checks whether the logged-on user belongs to a given default identity. The World identity
 * short-circuits to false. Any other identity is expanded through the identity cache into its
 * descendant identity ids, and the user's own identity id is then looked up in that set.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Security;

namespace Aras.Server.LORRELIN
{
    internal sealed class UserIsMemberOfIdentityHandler : IActionHandler<UserIsMemberOfIdentity, bool>
    {
        private readonly ICacheIdentity _cacheIdentity;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IIdentityModule _identity;

        public UserIsMemberOfIdentityHandler(ICacheIdentity cacheIdentity, ILogonUserInfo logonUserInfo,
            IIdentityModule identity)
        {
            _cacheIdentity = cacheIdentity;
            _logonUserInfo = logonUserInfo;
            _identity = identity;
        }

        public bool Invoke(UserIsMemberOfIdentity action)
        {
            var defIdentId = action.DefaultIdentityInstance.getID();

            // World yields false rather than true, so this handler never reports membership in it.
            if (defIdentId == SysIdentities.World)
            {
                return false;
            }

            string[] ident = [defIdentId];

            var icp = new IdentityCollectionProvider(_cacheIdentity);

            var childIdents = icp.GetDescendantIdentityIdsImplementation(ident);

            var userId = _logonUserInfo.ArasUserId;

            var userIdentId = _identity.GetIdentityIdByUserId(userId);

            // A null or empty user identity id gives false; otherwise the result depends only on
            // the descendant set built from the single-element array.
            if (!string.IsNullOrEmpty(userIdentId) && childIdents.Contains(userIdentId))
            {
                return true;
            }

            return false;
        }
    }
}
