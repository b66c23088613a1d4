/*
 * Wraps an IIdentityIdsContainer and mirrors every change of its full identity set into an
 * IIdentityListDbContainer, so the database-side identity-list ID tracks the identities currently
 * held. Read members and GetState pass straight through to the inner container, while
 * CurrentIdentityListId and GetIdentityListId pass to the database container. Each mutation first
 * changes the inner container and then re-sends the comma-joined AllIdentitiesList. The joined
 * text is read back from the inner container, so it would be stale if sent earlier.
 */
using Aras.Server.Security;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core.Application.IdentityList
{
    [Serializable]
#pragma warning disable CS0618
    internal class IdentityIdsListContainer : IIdentityIdsContainer, IGetIdentityListDb
#pragma warning restore CS0618
    {
        private readonly IIdentityIdsContainer _identityIdsContainer;
        private readonly IIdentityListDbContainer _identityListDbManager;

        public IdentityIdsListContainer(
            IIdentityIdsContainer identityIdsContainer,
            IIdentityListDbContainer identityListDbManager)
        {
            _identityIdsContainer = identityIdsContainer ?? throw new ArgumentNullException(nameof(identityIdsContainer));
            _identityListDbManager = identityListDbManager ?? throw new ArgumentNullException(nameof(identityListDbManager));
            // The constructor already pushes the initial identity set, so CurrentIdentityListId is
            // set as soon as the wrapper exists.
            _identityListDbManager.SetIdentityList(GetCommaSeparatedAllIdentitiesList());
        }

        public IReadOnlyCollection<string> AliasIdentitiesList
        {
            get { return _identityIdsContainer.AliasIdentitiesList; }
        }

        public IReadOnlyCollection<string> AllIdentitiesList
        {
            get { return _identityIdsContainer.AllIdentitiesList; }
        }

        public string AliasIdentitiesSQLList
        {
            get { return _identityIdsContainer.AliasIdentitiesSQLList; }
        }

        public string AllIdentitiesSQLList
        {
            get { return _identityIdsContainer.AllIdentitiesSQLList; }
        }

        public string CurrentIdentityListId
        {
            get { return _identityListDbManager.CurrentIdentityListId; }
        }

        public void SetIdentitiesList(string[] identityIds)
        {
            _identityIdsContainer.SetIdentitiesList(identityIds);
            _identityListDbManager.SetIdentityList(GetCommaSeparatedAllIdentitiesList());
        }

        public bool GrantIdentityImplementation(Identity identity)
        {
            var result = _identityIdsContainer.GrantIdentityImplementation(identity);
            _identityListDbManager.SetIdentityList(GetCommaSeparatedAllIdentitiesList());
            return result;
        }

        public bool RevokeIdentityImplementation(Identity identity)
        {
            var result = _identityIdsContainer.RevokeIdentityImplementation(identity);
            // Revoking resyncs only when the inner container reports a change, whereas granting
            // resyncs whatever the result.
            if (result)
            {
                _identityListDbManager.SetIdentityList(GetCommaSeparatedAllIdentitiesList());
            }

            return result;
        }

        public string GetIdentityListId(string identitiesList)
        {
            return _identityListDbManager.GetIdentityListId(identitiesList);
        }

        public void GetState(out IReadOnlyCollection<string> idsInitial, out IReadOnlyDictionary<string, IdentityGrant> identityGrantById)
        {
            _identityIdsContainer.GetState(out idsInitial, out identityGrantById);
        }

        public bool IdentityListHasId(params string[] ids)
        {
            return _identityIdsContainer.IdentityListHasId(ids);
        }

        private string GetCommaSeparatedAllIdentitiesList()
        {
            // The identities are joined in the inner collection's order. Identities A and B give
            // "A,B", and a different order gives different text and therefore a different ID.
            return string.Join(',', AllIdentitiesList);
        }
    }
}
