/*
 * Serves client method metadata through the shared cache: each getter passes CacheDriver a key and
 * a lambda that builds the value from the database's InnDatabase, and the lambda ignores its
 * ArrayList argument.
 */
using System.Collections;
using Aras.Server.Core;

namespace Aras.Server.Core;

/// <summary>
/// Client methods cache.
/// </summary>
[CacheDependency(CacheSegmentType.Memory, typeof(ClientMethodInfo), "GetItemTypeDependencies")]
[CacheDependency(CacheSegmentType.Memory, typeof(ClientMethodsList), "GetItemTypeDependencies")]
internal class CacheClientMethods(ICache cache, IDatabase database) : ICacheClientMethods
{
    private readonly ICache _cache = cache;
    private readonly IDatabase _database = database;

    /// <summary>
    /// The key is built from the id, so each method id has its own cache entry.
    /// </summary>
    public ClientMethodInfo GetClientMethod(string id) =>
        _cache.CacheDriver(
            ClientMethodInfo.GetKey(id),
            (ArrayList list) => ClientMethodInfo.GetInstance(id, _database.InnDatabase));

    /// <summary>
    /// The key takes no arguments, so the whole list shares a single entry.
    /// </summary>
    public ClientMethodsList GetClientMethods() =>
        _cache.CacheDriver(
            ClientMethodsList.GetKey(),
            (ArrayList list) => ClientMethodsList.GetInstance(_database.InnDatabase));
}
