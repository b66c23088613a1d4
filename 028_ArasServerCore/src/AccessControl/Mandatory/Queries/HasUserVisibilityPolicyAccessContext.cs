using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.Mandatory.Queries
{
    /// <summary>
    /// The items to check and the SQL of the user visibility policies to check them with.
    /// </summary>
    internal class HasUserVisibilityPolicyAccessContext
    {
        public IEnumerable<string> ItemIds { get; }

        public string UserVisibilityPolicySql { get; }

        public HasUserVisibilityPolicyAccessContext(IEnumerable<string> itemIds, string userVisibilityPolicySql)
        {
            ItemIds = itemIds;
            UserVisibilityPolicySql = userVisibilityPolicySql;
        }
    }
}
