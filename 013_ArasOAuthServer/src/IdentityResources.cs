/*
 * Registers the standard openid and profile identity resources as a list, which AddIdentityServer
 * registers as IEnumerable<IdentityResource>.
 */
using System.Collections.Generic;
using IdentityServer4.Models;

namespace Aras.OAuth.Server
{
    internal class IdentityResources : List<IdentityResource>
    {
        internal IdentityResources()
        {
            Add(new IdentityServer4.Models.IdentityResources.OpenId());
            Add(new IdentityServer4.Models.IdentityResources.Profile());
        }
    }
}
