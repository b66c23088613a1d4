/*
 * Creates a properties expression visitor for an entity type and an item type.
 */
namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal interface IItemPropertiesExpressionVisitorCreator
    {
        ItemPropertiesExpressionVisitor Create(CurrentEntityType entityType, ItemTypeInfo itemTypeInfo);
    }
}
