namespace Aras.Server.Core;

/// <summary>
/// Lists through the server cache; each lookup (criteria and value) has its own entry.
/// </summary>
[CacheDependency(CacheSegmentType.Item, typeof(ListInfo), nameof(ListInfo.GetItemTypeDependencies))]
internal class CacheList(ICache cache, IDatabase database) : ICacheList
{
    public ListInfo GetList(string value, CriteriaType criteria) =>
        Find(value, criteria) ?? throw new System.ArgumentException($"List '{value}' is not found", nameof(value));

    public ListInfo GetList(string dataSource) => Find(dataSource, CriteriaType.Id);

    private ListInfo Find(string value, CriteriaType criteria) =>
        string.IsNullOrEmpty(value) ? null : cache.CacheDriver(
            ListInfo.GetKey(value, criteria),
            list => ListInfo.GetInstance(value, criteria, database.InnDatabase));
}
