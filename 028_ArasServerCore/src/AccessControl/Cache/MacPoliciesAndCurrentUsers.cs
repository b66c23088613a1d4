/*
 * Holds two lookups fixed at construction: MacCurrentUser entries keyed by user id, and a
 * collection of Mandatory.MacPolicy objects. Both properties are getter-only, so the references
 * never change, though the constructor stores the passed collections without copying them.
 */
using System.Collections.Generic;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.Server.Core.AccessControl.Cache
{
    internal class MacPoliciesAndCurrentUsers
    {
        public MacPoliciesAndCurrentUsers(
            IReadOnlyDictionary<string, MacCurrentUser> macCurrentUserByUserId,
            IReadOnlyCollection<Mandatory.MacPolicy> activeMacPolicyHavingCanGetAndCanDiscover)
        {
            MacCurrentUserByUserId = macCurrentUserByUserId;
            ActiveMacPolicyHavingCanGetAndCanDiscover = activeMacPolicyHavingCanGetAndCanDiscover;
        }

        public IReadOnlyCollection<Mandatory.MacPolicy> ActiveMacPolicyHavingCanGetAndCanDiscover { get; }

        public IReadOnlyDictionary<string, MacCurrentUser> MacCurrentUserByUserId { get; }
    }
}
