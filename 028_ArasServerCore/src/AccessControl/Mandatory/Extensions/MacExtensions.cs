/*
 * Flattens policies into their Discover and Get conditions, adding one condition for a policy when
 * both share a RefId and both otherwise.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.Mandatory.Extensions;

internal static class MacExtensions
{
    internal static IEnumerable<MacCondition> GetDistinctCanDiscoverAndCanGetConditions(this IEnumerable<MacPolicy> macPolicies)
    {
        var conditions = new List<MacCondition>();

        foreach (var macPolicy in macPolicies)
        {
            // Duplicates are dropped only within one policy; equal conditions from different
            // policies all stay.
            if (macPolicy.Discover.RefId == macPolicy.Get.RefId)
            {
                conditions.Add(macPolicy.Discover);
            }
            else
            {
                conditions.Add(macPolicy.Discover);
                conditions.Add(macPolicy.Get);
            }
        }

        return conditions;
    }
}
