/*
 * Pairs an item id with the id of its parent.
 */
namespace Aras.QueryBuilder;

internal class JoinRecord
{
    public string ItemId { get; set; }
    public string ParentId { get; set; }
}
