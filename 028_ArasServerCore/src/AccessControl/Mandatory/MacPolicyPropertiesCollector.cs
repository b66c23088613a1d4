/*
 * Works out which item or user properties the policy's Discover and Get conditions need, and
 * returns them in a MacPropertiesContainer. Both public methods parse every condition and walk it
 * with one properties visitor created for the entity kind and item type, so properties from all
 * conditions accumulate in a single container. Each method then adds a few properties of its own.
 * The item path adds those needed when the container carries user visibility policy SQL, and the
 * user path adds id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.QueryBuilder;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory.Validation;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal class MacPolicyPropertiesCollector : IMacPolicyPropertiesCollector
{
    private readonly IMacConditionParser _conditionParser;
    private readonly IItemPropertiesExpressionVisitorCreator _itemPropertiesVisitorCreator;
    private readonly ICacheItemType _cacheItemType;

    public MacPolicyPropertiesCollector(IMacConditionParser conditionParser,
        IItemPropertiesExpressionVisitorCreator itemPropertiesVisitorCreator,
        ICacheItemType cacheItemType)
    {
        _conditionParser = conditionParser;
        _itemPropertiesVisitorCreator = itemPropertiesVisitorCreator;
        _cacheItemType = cacheItemType;
    }

    public MacPropertiesContainer CollectItemProperties(IEnumerable<MacCondition> discoverAndGetConditions, ItemTypeInfo itemTypeInfo)
    {
        var container = LoadMacProperties(CurrentEntityType.CurrentItem, discoverAndGetConditions, itemTypeInfo);

        // The extra properties are added only when the walk produced user visibility policy SQL; a
        // null or empty string skips them.
        if (!string.IsNullOrEmpty(container.UserVisibilityPolicySql))
        {
            AddPropertiesRequiredForUserVisibilityPolicyLogic(itemTypeInfo.Name, container);
        }

        return container;
    }

    public MacPropertiesContainer CollectUserProperties(IEnumerable<MacCondition> discoverAndGetConditions)
    {
        // The User item type is looked up by name, so user properties are resolved against it
        // whatever item type the policy controls.
        var userItemType = _cacheItemType.GetItemType(CriteriaType.Name, "User");
        var container = LoadMacProperties(CurrentEntityType.CurrentUser, discoverAndGetConditions, userItemType);

        // The id property is added only when there is at least one condition; with no conditions,
        // the container is returned as the visitor produced it.
        if (discoverAndGetConditions.Any() && !container.Properties.ContainsKey("id"))
        {
            container.Properties.TryAdd("id", typeof(string));
        }

        return container;
    }

    /// <summary>
    /// Only the User, Identity and Alias item types get extra properties, and any other name leaves
    /// the container unchanged. TryAdd keeps any type the visitor already recorded under the same
    /// name.
    /// </summary>
    private static void AddPropertiesRequiredForUserVisibilityPolicyLogic(string itemTypeName, MacPropertiesContainer container)
    {
        switch (itemTypeName)
        {
            case "User":
                container.Properties.TryAdd("id", typeof(string));
                break;
            case "Identity":
                container.Properties.TryAdd("is_alias", typeof(bool?));
                container.Properties.TryAdd("id", typeof(string));
                break;
            case "Alias":
                container.Properties.TryAdd("related_id", typeof(string));
                break;
        }
    }

    private MacPropertiesContainer LoadMacProperties(CurrentEntityType entityType, IEnumerable<MacCondition> discoverAndGetConditions, ItemTypeInfo itemTypeInfo)
    {
        var propertiesVisitor = _itemPropertiesVisitorCreator.Create(entityType, itemTypeInfo);

        foreach (var condition in discoverAndGetConditions)
        {
            // Processing stops at the first condition with validation messages, which are joined
            // with CRLF into a plain Exception; properties gathered from earlier conditions are
            // discarded with it.
            var expression = _conditionParser.Parse(condition, out var validationResult);

            if (validationResult.Any())
            {
                throw new Exception(string.Join("\r\n", validationResult));
            }

            expression.Accept(propertiesVisitor);
        }

        return propertiesVisitor.GetProperties();
    }
}
