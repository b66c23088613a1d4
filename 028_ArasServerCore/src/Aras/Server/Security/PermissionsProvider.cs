/*
 * Supplies the current user's Permissions, built once and then cached per instance. GetPermissions
 * tries only the session-backed container. SetPermissions falls back to loading identities from
 * the database, storing them in the session through the holder and caching the result, so later
 * scopes can rebuild them without the database.
 */
#nullable enable
namespace Aras.Server.Security
{
    using Aras.Server.Core;

    internal class PermissionsProvider : IPermissionsProvider
    {
        private readonly IIdentityIdsContainerHolder _identityIdsContainerHolder;
        private readonly IIdentitiesContainerFactory _identitiesContainerFactory;

        private Permissions? _permissions;

        public PermissionsProvider(IIdentityIdsContainerHolder identityIdsContainerHolder, IIdentitiesContainerFactory identitiesContainerFactory)
        {
            _identityIdsContainerHolder = identityIdsContainerHolder;
            _identitiesContainerFactory = identitiesContainerFactory;
        }

        public Permissions? GetPermissions()
        {
            return _permissions ?? InitPermissionsFromContainer();
        }

        public Permissions? SetPermissions(IInnovatorDatabase db, string userId)
        {
            // Existing permissions, whether cached or rebuilt from the session, take priority; db
            // and userId are used only when neither is available.
            return GetPermissions() ?? InitPermissionsFromFactory(db, userId);
        }

        private Permissions InitPermissionsFromFactory(IInnovatorDatabase db, string userId)
        {
            var container = _identitiesContainerFactory.Create(db, userId);
            _identityIdsContainerHolder.Hold(container);
            _permissions = new Permissions(container);
            return _permissions;
        }

        private Permissions? InitPermissionsFromContainer()
        {
            // A null container leaves _permissions null, so the caller gets null and the next call
            // tries again.
            var container = _identityIdsContainerHolder.Container;

            if (container != null)
            {
                _permissions = new Permissions(container);
            }

            return _permissions;
        }
    }
}
