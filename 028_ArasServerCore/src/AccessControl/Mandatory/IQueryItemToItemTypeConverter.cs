/*
 * Resolves a query item, given its alias and item type id, to item type information.
 */
using Aras.QueryBuilder;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal interface IQueryItemToItemTypeConverter
    {
        ItemTypeInfo ConvertToItemTypeInfo(string queryItemAlias, string queryItemItemTypeId, MethodGeneratorContext context);
    }
}
