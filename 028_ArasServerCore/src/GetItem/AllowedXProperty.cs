namespace Aras.Server.Core
{
    /// <summary>
    /// An extended property allowed on an item type (its SourceId): its value is read from its
    /// storage table, joined to the item's row by item id and item type.
    /// </summary>
    public class AllowedXProperty : PropertyInfo
    {
    }
}
