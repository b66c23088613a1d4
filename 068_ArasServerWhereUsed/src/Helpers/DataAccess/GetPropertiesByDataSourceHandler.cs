/*
 * Resolves the action to a cached list of item-typed properties whose data source is among the
 * given type ids. xProperties are included only when an xPropertyDefinition item type exists. That
 * flag is part of the cache key, so lists with and without xProperties are stored apart. On a
 * cache miss, the factory delegate runs the query in PropByDataSourceList.GetInstance with the
 * same ids and flag used for the key.
 */
using System.Collections.Generic;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.WhereUsed.Abstractions.Internal.Helpers.DataAccess;

namespace Aras.Server.WhereUsed.Helpers.DataAccess
{
    internal sealed class GetPropertiesByDataSourceHandler : IActionHandler<GetPropertiesByDataSource, 
        IEnumerable<Abstractions.Internal.Helpers.DataAccess.DTO.PropByDataSourceInfo>>
    {
        private readonly Core.Abstractions.Internal.IErrorLookup _errorLookup;
        private readonly IDatabase _database;
        private readonly ICacheItemType _cacheItemType;
        private readonly ICache _cache;

        public GetPropertiesByDataSourceHandler(
            Core.Abstractions.Internal.IErrorLookup errorLookup, 
            IDatabase database,
            ICacheItemType cacheItemType,
            ICache cache)
        {
            _errorLookup = errorLookup;
            _database = database;
            _cacheItemType = cacheItemType;
            _cache = cache;
        }

        public IEnumerable<Abstractions.Internal.Helpers.DataAccess.DTO.PropByDataSourceInfo> Invoke(GetPropertiesByDataSource action)
        {
            IList<string> allTypeIds = action.AllTypeIds;
            // A null from TryGetItemType leaves the xProperty branches out of both the key and the
            // query.
            bool includeXProps = _cacheItemType.TryGetItemType(CriteriaType.Name, "xPropertyDefinition") != null;

            return _cache.CacheDriver<Cacheable.PropByDataSourceList>(
                Cacheable.PropByDataSourceList.GetKey(
                    allTypeIds,
                    includeXProps),
                    _ => Cacheable.PropByDataSourceList.GetInstance(
                        allTypeIds,
                        includeXProps,
                        _database,
                        _errorLookup));
        }
    }
}
