/*
 * Keeps a user's identity lists in the session under two keys and rebuilds an identity-id
 * container from them on demand. Hold writes the lists into the session, and Container lazily
 * turns them back into a container through the factory and caches it for the life of this object.
 */
#nullable enable
namespace Aras.Server.Security
{
    using System.Collections.Generic;
    using Aras.Server.Core;
    using Aras.Server.Core.Application.IdentityList;

    internal class IdentityIdsSessionContainerHolder : IIdentityIdsContainerHolder
    {
        private const string SessionKeyForIdentityList = "CurrentIdentityList";
        private const string SessionKeyForAliasList = "CurrentAliasList";

        private readonly IInnovatorSession _session;
        private readonly IIdentitiesContainerFactory _containerFactory;
        private IIdentityIdsContainer? _container;

        public IdentityIdsSessionContainerHolder(IInnovatorSession session, IIdentitiesContainerFactory containerFactory)
        {
            _session = session;
            _containerFactory = containerFactory;
        }

        public IIdentityIdsContainer? Container
        {
            get
            {
                if (_container == null)
                {
                    var identityList = (IEnumerable<string>?)_session[SessionKeyForIdentityList];
                    var aliasIdentityList = (IEnumerable<string>?)_session[SessionKeyForAliasList];

                    // Both lists are needed to rebuild. If either is absent, for example before
                    // Hold has run for this session, the result is null and nothing is cached, so
                    // the next read tries again.
                    if (identityList == null || aliasIdentityList == null)
                    {
                        return null;
                    }

                    _container = _containerFactory.Create(aliasIdentityList, identityList);
                }

                return _container;
            }
        }

        public void Hold(IIdentityIdsContainer container)
        {
            _session[SessionKeyForIdentityList] = container.AllIdentitiesList;
            _session[SessionKeyForAliasList] = container.AliasIdentitiesList;

            // clear to avoid stale data
            _container = null;
        }
    }
}
