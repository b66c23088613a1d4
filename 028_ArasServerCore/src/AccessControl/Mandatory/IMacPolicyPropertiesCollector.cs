/*
 * Gathers the properties that discover and get conditions reference, collecting item properties
 * for an item type and user properties separately, each into a container.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal interface IMacPolicyPropertiesCollector
    {
        MacPropertiesContainer CollectItemProperties(IEnumerable<MacCondition> discoverAndGetConditions, ItemTypeInfo itemTypeInfo);

        MacPropertiesContainer CollectUserProperties(IEnumerable<MacCondition> discoverAndGetConditions);
    }
}
