using System.Collections.Generic;

namespace Aras.Server.Security
{
    /// <summary>
    /// The identities the current user acts as, with the grants and revokes made during the
    /// request and the id of the stored list they form.
    /// </summary>
    internal interface IIdentityIdsContainer
    {
        IReadOnlyCollection<string> AliasIdentitiesList { get; }

        IReadOnlyCollection<string> AllIdentitiesList { get; }

        string AliasIdentitiesSQLList { get; }

        string AllIdentitiesSQLList { get; }

        string CurrentIdentityListId { get; }

        void SetIdentitiesList(string[] identityIds);

        bool GrantIdentityImplementation(Identity identity);

        bool RevokeIdentityImplementation(Identity identity);

        void GetState(out IReadOnlyCollection<string> idsInitial, out IReadOnlyDictionary<string, IdentityGrant> identityGrantById);

        bool IdentityListHasId(params string[] ids);
    }
}
