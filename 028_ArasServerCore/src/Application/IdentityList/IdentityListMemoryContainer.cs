using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Security;

namespace Aras.Server.Core.Application.IdentityList
{
    /// <summary>
    /// Holds the identities a user acts as in memory: the list found at logon, and the grants and
    /// revokes made on it since. Granting an identity already held, or revoking one not held,
    /// changes nothing and answers false.
    /// </summary>
    [Serializable]
    internal class IdentityListMemoryContainer : IIdentityIdsContainer
    {
        private readonly List<string> _aliasIdentities;
        private List<string> _idsInitial;
        private readonly Dictionary<string, IdentityGrant> _identityGrantById = new Dictionary<string, IdentityGrant>(GuidModuleInternal.EqualityComparer);

        public IdentityListMemoryContainer(IdentitiesManager identitiesManager)
        {
            _aliasIdentities = identitiesManager.AliasIdentitiesList.ToList();
            _idsInitial = identitiesManager.AllIdentitiesList.ToList();
        }

        public IReadOnlyCollection<string> AliasIdentitiesList => _aliasIdentities;

        /// <summary>The logon list less its revoked ids, then the granted ids in the order they were granted.</summary>
        public IReadOnlyCollection<string> AllIdentitiesList =>
            _idsInitial.Where(id => !_identityGrantById.TryGetValue(id, out var grant) || grant != IdentityGrant.Revoked)
                .Concat(_identityGrantById.Where(g => g.Value == IdentityGrant.Granted).Select(g => g.Key))
                .ToList();

        public string AliasIdentitiesSQLList => ToSqlList(AliasIdentitiesList);

        public string AllIdentitiesSQLList => ToSqlList(AllIdentitiesList);

        /// <summary>Lists in memory have no stored id; the database container gives it.</summary>
        public string CurrentIdentityListId => null;

        /// <summary>Takes the ids as the whole list, dropping the grants and revokes made before.</summary>
        public void SetIdentitiesList(string[] identityIds)
        {
            _idsInitial = identityIds.ToList();
            _identityGrantById.Clear();
        }

        public bool GrantIdentityImplementation(Identity identity)
        {
            if (IdentityListHasId(identity.Id))
            {
                return false;
            }

            // A revoked logon identity comes back by losing its revoke; any other becomes a grant.
            if (_identityGrantById.Remove(identity.Id) && _idsInitial.Contains(identity.Id, GuidModuleInternal.EqualityComparer))
            {
                return true;
            }

            _identityGrantById[identity.Id] = IdentityGrant.Granted;
            return true;
        }

        public bool RevokeIdentityImplementation(Identity identity)
        {
            if (!IdentityListHasId(identity.Id))
            {
                return false;
            }

            // A granted identity loses its grant; a logon identity is marked revoked.
            if (!_identityGrantById.Remove(identity.Id))
            {
                _identityGrantById[identity.Id] = IdentityGrant.Revoked;
            }

            return true;
        }

        public void GetState(out IReadOnlyCollection<string> idsInitial, out IReadOnlyDictionary<string, IdentityGrant> identityGrantById)
        {
            idsInitial = _idsInitial.ToList();
            identityGrantById = new Dictionary<string, IdentityGrant>(_identityGrantById, GuidModuleInternal.EqualityComparer);
        }

        public bool IdentityListHasId(params string[] ids)
        {
            var all = AllIdentitiesList;
            return ids.Any(id => all.Contains(id, GuidModuleInternal.EqualityComparer));
        }

        private static string ToSqlList(IEnumerable<string> ids)
        {
            return string.Join(",", ids.Select(id => "'" + id.Replace("'", "''") + "'"));
        }
    }
}
