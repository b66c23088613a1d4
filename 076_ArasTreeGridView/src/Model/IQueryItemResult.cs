/*
 * Exposes a query result item's properties, property attributes, alias, reference path and id.
 */
namespace Aras.TreeGridView.Model
{
    public interface IQueryItemResult
    {
        string GetProperty(string name);

        string GetPropertyAttribute(string propertyName, string attributeName);

        string QueryAlias { get; }

        string QueryReferencePath { get; }
        string ItemId { get; }
    }
}
