namespace Aras.Server.Security
{
    using System.Collections.Generic;

    /// <summary>
    /// The identities of the logged-on user in one lifetime scope, over the container that holds
    /// them and keeps their stored list id current.
    /// </summary>
    internal class Permissions
    {
        private readonly IIdentityIdsContainer _container;

        public Permissions(IIdentityIdsContainer container)
        {
            _container = container;
        }

        public IReadOnlyCollection<string> CurrentUserIdentitiesList => _container.AllIdentitiesList;

        public IReadOnlyCollection<string> AliasIdentitiesList => _container.AliasIdentitiesList;

        public string IdentityListId => _container.CurrentIdentityListId;

        /// <summary>False when the user already holds the identity.</summary>
        public bool GrantIdentity(Identity identity) => _container.GrantIdentityImplementation(identity);

        /// <summary>False when the user does not hold the identity.</summary>
        public bool RevokeIdentity(Identity identity) => _container.RevokeIdentityImplementation(identity);

        public void SetIdentitiesList(string[] identityIds) => _container.SetIdentitiesList(identityIds);

        public bool IdentityListHasId(params string[] ids) => _container.IdentityListHasId(ids);

        public void GetState(out IReadOnlyCollection<string> idsInitial, out IReadOnlyDictionary<string, IdentityGrant> identityGrantById) =>
            _container.GetState(out idsInitial, out identityGrantById);
    }
}
