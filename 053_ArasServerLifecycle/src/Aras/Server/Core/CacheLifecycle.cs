/*
 * Supplies lifecycle states, maps and transitions through a shared cache. Each getter builds a key
 * from its id and passes the cache that key with a factory lambda that produces the value. Most
 * factories send a request object to the action processor; the transitions factory instead builds
 * the list directly from the database, identity, method and logon user services. The class
 * attributes tie each cached lifecycle type to the Relationships cache segment.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.Cache;
using System.Collections;

namespace Aras.Server.Core
{
    [CacheDependency(CacheSegmentType.Relationships, typeof(LCStatesList), "GetItemTypeDependencies")]
    [CacheDependency(CacheSegmentType.Relationships, typeof(LifeCycleMapInfo), "GetItemTypeDependencies")]
    [CacheDependency(CacheSegmentType.Relationships, typeof(LCMapsList), "GetItemTypeDependencies")]
    [CacheDependency(CacheSegmentType.Relationships, typeof(LifeCycleStateInfo), "GetItemTypeDependencies")]
    [CacheDependency(CacheSegmentType.Relationships, typeof(LCTransitionsList), "GetItemTypeDependencies")]
    internal class CacheLifecycle : ICacheLifecycle
    {
        private readonly ICache _cache;
        private readonly IDatabase _database;
        private readonly ICacheIdentity _cacheIdentity;
        /// <summary>
        /// Holds this same instance (set in the constructor), so transitions lists built here
        /// receive this object as their lifecycle cache.
        /// </summary>
        private readonly ICacheLifecycle _cacheLifecycle;
        private readonly ICacheMethod _cacheMethod;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IActionProcessor _actionProcessor;

        public CacheLifecycle(ICache cache,
             IDatabase database,
             ICacheIdentity cacheIdentity,
             ICacheMethod cacheMethod,
             ILogonUserInfo logonUserInfo,
             IActionProcessor actionProcessor)
        {
            _cache = cache;
            _database = database;
            _cacheIdentity = cacheIdentity;
            _cacheLifecycle = this;
            _cacheMethod = cacheMethod;
            _logonUserInfo = logonUserInfo;
            _actionProcessor = actionProcessor;
        }

        public LifeCycleStateInfo GetLCSInfo(string id)
        {
            // A null or empty id returns null without touching the cache; the other getters pass
            // their ids through unchecked.
            if (string.IsNullOrEmpty(id))
                return null;
            return _cache.CacheDriver(
                    LifeCycleStateInfo.GetKey(id),
                    (ArrayList list) => _actionProcessor.Process(new GetLifeCycleStateInfo(id))
                    );
        }
        public LifeCycleMapInfo GetLcMap(string id)
        {
            return _cache.CacheDriver(
                    LifeCycleMapInfo.GetKey(id),
                    (ArrayList list) => _actionProcessor.Process(new GetLifeCycleMapInfo(id))
                    );
        }

        public LCMapsList GetLcMaps(string sourceId)
        {
            return _cache.CacheDriver(
                    LCMapsList.GetKey(sourceId),
                    (ArrayList list) => _actionProcessor.Process(new GetLCMapsList(sourceId))
                    );
        }

        public LCStatesList GetLcStates(string sourceId)
        {
            return _cache.CacheDriver(
                    LCStatesList.GetKey(sourceId),
                    (ArrayList list) => _actionProcessor.Process(new GetLCStatesList(sourceId))
                    );
        }

        public LCTransitionsList GetLcTransitions(string sourceId)
        {
            return _cache.CacheDriver(
                    LCTransitionsList.GetKey(sourceId, _logonUserInfo),
                    (ArrayList list) => LCTransitionsList.GetInstance(sourceId, (IInnovatorDatabase)_database.InnDatabase, _cacheIdentity, _cacheLifecycle, _cacheMethod, _logonUserInfo)
                    );
        }
    }
}
