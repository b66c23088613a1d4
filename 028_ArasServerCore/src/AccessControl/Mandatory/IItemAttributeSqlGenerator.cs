/*
 * Turns an item attribute into SQL text for an item type, against the current item or current
 * user.
 */
namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal interface IItemAttributeSqlGenerator
    {
        string Generate(
            ItemAttributeInfo itemAttribute,
            ItemTypeInfo itemType,
            CurrentEntityType currentEntityType);
    }
}
