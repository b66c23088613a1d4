/*
 * Holds the item type names used to find and create query definition parts. ParametersHelper uses
 * QueryParameter both to read existing parameter relationships and to create new ones.
 */
namespace Aras.QueryBuilder.DataModel
{
    internal static class ItemTypeNames
    {
        internal const string QueryDefinition = "qry_QueryDefinition";
        internal const string QueryItem = "qry_QueryItem";
        internal const string QueryReference = "qry_QueryReference";
        internal const string QueryParameter = "qry_QueryParameter";
        internal const string QueryItemSelectProperty = "qry_QueryItemSelectProperty";
        internal const string QueryItemSortProperty = "qry_QueryItemSortProperty";
    }
}
