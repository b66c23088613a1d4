/*
 * Exposes the current user's identities for a request through a Permissions object fetched from
 * the provider on every access. A null Permissions means no logon: lists come back empty, checks
 * return false, the identity list id is null and setters do nothing. GrantIdentity resolves the
 * identity by id or by name and grants it. It returns a scope whose disposal revokes the identity
 * only when the grant added it. GetState exposes the initial ids and the grants.
 */
namespace Aras.Server.Security
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Aras.Server.Core;
    using Aras.Server.Core.Abstractions.Internal;

    /// <summary>
    /// The identities of the current user for the request, read from the permissions of the
    /// lifetime scope; before logon there are none and the user is not defined.
    /// </summary>
    internal class SecurityPermissionsInternal : ISecurityPermissions
    {
        private readonly PermissionsProvider _permissionsProvider;
        private readonly ICacheIdentity _cacheIdentity;

        public SecurityPermissionsInternal(PermissionsProvider permissionsProvider, ICacheIdentity cacheIdentity)
        {
            _permissionsProvider = permissionsProvider;
            _cacheIdentity = cacheIdentity;
        }

        /// <summary>
        /// Not cached: every member re-reads the provider, so a logon or logoff during the request
        /// is seen at once.
        /// </summary>
        private Permissions Permissions => _permissionsProvider.GetPermissions();

        public bool IsDefined => Permissions != null;

        /// <summary>
        /// Falls back to an empty array before logon instead of null.
        /// </summary>
        public IReadOnlyCollection<string> CurrentUserIdentitiesList => Permissions?.CurrentUserIdentitiesList ?? Array.Empty<string>();

        public string IdentityListId => Permissions?.IdentityListId;

        public IDisposable GrantIdentity(string identityId)
        {
            // Wraps the id in an Identity and takes the grant path below.
            return GrantIdentity(Identity.GetById(identityId));
        }

        /// <summary>
        /// An identity named by name is found in the identity cache. Disposing the answer revokes the
        /// identity again, unless the user held it before.
        /// </summary>
        public IDisposable GrantIdentity(Identity identity)
        {
            // Granting needs a logged-on user; without one this throws before anything changes.
            var permissions = Permissions ?? throw new InvalidOperationException("No user is logged on to grant an identity to.");
            // An identity with no id is resolved by name through the identity cache, which throws
            // when the name is unknown.
            var withId = identity.Id != null ? identity : Identity.GetById(_cacheIdentity.GetIdentityInfo(CriteriaType.Name, identity.Name).Id);
            // The grant's result is kept in the scope; when it reports false, disposing the scope
            // does nothing.
            return new IdentityGrantScope(permissions, withId, permissions.GrantIdentity(withId));
        }

        public void SetIdentitiesList(IList<string> identitiesList)
        {
            // The list is copied to an array; before logon the call does nothing.
            Permissions?.SetIdentitiesList(identitiesList.ToArray());
        }

        public bool IdentityListHasId(IEnumerable<string> ids)
        {
            // True when any of the ids is in the current list; false before logon.
            return Permissions?.IdentityListHasId(ids.ToArray()) ?? false;
        }

        public bool IdentityListHasId(IReadOnlyCollection<string> identityList, IEnumerable<string> ids)
        {
            // Checks a supplied list and never touches Permissions; ids compare with the GUID
            // comparer, and an empty ids sequence gives false.
            return ids.Any(id => identityList.Contains(id, GuidModuleInternal.EqualityComparer));
        }

        public IEnumerable<string> GetIsAliasIdentitiesList()
        {
            return Permissions?.AliasIdentitiesList ?? Array.Empty<string>();
        }

        public bool UserHasRootIdentity()
        {
            return IdentityListHasId(new[] { SysIdentities.SuperUser });
        }

        public bool UserHasAdminIdentity()
        {
            // safeCheck makes a missing Administrators identity return null, which makes the
            // answer false instead of throwing.
            var administrators = _cacheIdentity.GetIdentityInfo(CriteriaType.Name, SysIdentities.Administrators.Name, true);
            return administrators != null && IdentityListHasId(new[] { administrators.Id });
        }

        public bool UserHasRootOrAdminIdentity()
        {
            // Short-circuits, so the admin lookup runs only for users without the super user
            // identity.
            return UserHasRootIdentity() || UserHasAdminIdentity();
        }

        /// <summary>Before logon there are no identities and no grants.</summary>
        public (IReadOnlyCollection<string> idsInitial, IReadOnlyDictionary<string, IdentityGrant> identityGrantById) GetState()
        {
            // A fresh empty dictionary is returned each time, so callers can't share state through
            // it.
            if (Permissions == null)
            {
                return (Array.Empty<string>(), new Dictionary<string, IdentityGrant>());
            }

            Permissions.GetState(out var idsInitial, out var identityGrantById);
            return (idsInitial, identityGrantById);
        }

        /// <summary>Revokes the granted identity when disposed, once.</summary>
        private sealed class IdentityGrantScope : IDisposable
        {
            private readonly Permissions _permissions;
            private readonly Identity _identity;
            private bool _granted;

            public IdentityGrantScope(Permissions permissions, Identity identity, bool granted)
            {
                _permissions = permissions;
                _identity = identity;
                _granted = granted;
            }

            public void Dispose()
            {
                // The flag is cleared before revoking, so a second Dispose, or one after a failed
                // revoke, does nothing.
                if (_granted)
                {
                    _granted = false;
                    _permissions.RevokeIdentity(_identity);
                }
            }
        }
    }
}
