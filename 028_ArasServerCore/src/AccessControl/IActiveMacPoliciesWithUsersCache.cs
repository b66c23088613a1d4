/*
 * Looks up a Mac current user by id, and the active Mac policies having get and discover for one
 * item type id.
 */
using System.Collections.Generic;
using Aras.Server.Core.AccessControl.Cache;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.Server.Core.AccessControl
{
    internal interface IActiveMacPoliciesWithUsersCache
    {
        MacCurrentUser GetMacCurrentUserById(string userId);

        IReadOnlyCollection<MacPolicy> GetActiveMacPoliciesHavingCanGetAndCanDiscover(string itemTypeId);
    }
}
