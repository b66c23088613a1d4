/*
 * Carries optional fetch and offset counts with partition and partition-candidate properties.
 */
namespace Aras.QueryBuilder;

internal class GetItemFetchConfiguration
{
    public int? Fetch { get; set; }
    public int? Offset { get; set; }
    public QueryItemProperty Partition { get; set; }
    public QueryItemProperty PartitionCandidate { get; set; }
}
