/*
 * Pairs an item type with the node definition named as its entry node, which may be null. Both
 * values are fixed when the object is constructed.
 */
using Aras.Server.Core;

#nullable enable

namespace Aras.Server.GraphNavigation;

internal class GraphViewItemType
{
    #region Properties

    public ItemTypeInfo ItemType { get; }
    public GraphNodeDefinition? NodeDefinition { get; }

    #endregion

    #region Constructors

    public GraphViewItemType(ItemTypeInfo itemType, GraphNodeDefinition? nodeDefinition)
    {
        ItemType = itemType;
        NodeDefinition = nodeDefinition;
    }

    #endregion
}
