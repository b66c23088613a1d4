/*
 * Returns vault information by id through the shared cache: on a miss the cache driver calls the
 * supplied factory, which loads the vault from the database. A null or empty id returns null
 * without touching the cache.
 */
using System.Collections;
using Aras.Server.Core;

namespace Aras.Server.Vault;

/// <summary>
/// Cache implementation for vault information.
/// </summary>
[CacheDependency(CacheSegmentType.Server, typeof(VaultInfo), "GetItemTypeDependencies")]
internal class CacheVaultServer : ICacheVaultServer
{
    private readonly ICache _cache;
    private readonly IDatabase _database;

    public CacheVaultServer(ICache cache, IDatabase database)
    {
        _cache = cache;
        _database = database;
    }

    public VaultInfo GetVaultInfo(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return _cache.CacheDriver(
            VaultInfo.GetKey(id),
            ((ArrayList _) => VaultInfo.GetInstance(id, _database.InnDatabase)));
    }
}
