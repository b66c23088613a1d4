/*
 * Builds identity-id containers for a user in one of two ways: by loading identities from the
 * database through IdentitiesManager with the identity cache, or from alias and full identity
 * lists already in hand. Both paths end in CreateIdentityIdsContainer, which wraps the manager in
 * an in-memory list container and pairs it with the shared database container.
 */
namespace Aras.Server.Security
{
    using System.Collections.Generic;
    using Aras.Server.Core;
    using Aras.Server.Core.Application.IdentityList;

    internal class IdentitiesContainerFactory : IIdentitiesContainerFactory
    {
        private readonly ICacheIdentity _cache;
        private readonly IIdentityListDbContainer _identityListDbContainer;

        public IdentitiesContainerFactory(IIdentityListDbContainer identityListDbContainer, ICacheIdentity cache)
        {
            _cache = cache;
            _identityListDbContainer = identityListDbContainer;
        }

        public IIdentityIdsContainer Create(IInnovatorDatabase db, string userId)
        {
            var identitiesManager = IdentitiesManager.Create(db, _cache, userId);

            return CreateIdentityIdsContainer(identitiesManager);
        }

        /// <summary>
        /// Used when the lists were saved earlier, for example in the session, so this path takes
        /// no database handle or user id.
        /// </summary>
        public IIdentityIdsContainer Create(IEnumerable<string> aliasIdentitiesList, IEnumerable<string> allIdentitiesList)
        {
            var identitiesManager = IdentitiesManager.Create(aliasIdentitiesList, allIdentitiesList);

            return CreateIdentityIdsContainer(identitiesManager);
        }

        private IIdentityIdsContainer CreateIdentityIdsContainer(IdentitiesManager identitiesManager)
        {
            IIdentityIdsContainer container = new IdentityIdsListContainer(new IdentityListMemoryContainer(identitiesManager), _identityListDbContainer);

            return container;
        }
    }
}
