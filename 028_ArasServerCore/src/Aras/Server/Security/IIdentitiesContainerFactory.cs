/*
 * Creates identity id containers either from a database and a user id, or from given alias and
 * full identity id lists.
 */
using System.Collections.Generic;
using Aras.Server.Core;
using Aras.Server.Core.Application.IdentityList;

namespace Aras.Server.Security
{
    internal interface IIdentitiesContainerFactory
    {
        IIdentityIdsContainer Create(IInnovatorDatabase db, string userId);

        IIdentityIdsContainer Create(IEnumerable<string> aliasIdentitiesList, IEnumerable<string> allIdentitiesList);
    }
}
