/*
 * Loads a map from each identity id to a set of user ids.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl
{
    internal interface IUserIdentityLoader
    {
        IReadOnlyDictionary<string, ISet<string>> GetIdentityIdUserIds();
    }
}
