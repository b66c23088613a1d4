/*
 * Returns the cached record for an identity-list ID, building it through Generate.Query when the
 * cache needs a value. It rejects a record whose stored list text differs from the requested one.
 */
using System;
using System.Collections;
using Aras.Server.Core;

namespace Aras.Server.Core.Application.IdentityList.InfoCacheable.Get
{
    internal class Query : IQuery<Request, Response>
    {
        private readonly ICache _cache;
        private readonly Application.IdentityList.InfoCacheable.Generate.Query _generateQuery;
        private readonly ISystemClock _systemClock;

        public Query(
            ICache cache,
            Application.IdentityList.InfoCacheable.Generate.Query generateQuery,
            ISystemClock systemClock)
        {
            _cache = cache;
            _generateQuery = generateQuery;
            _systemClock = systemClock;
        }

        public virtual Response Ask(Request request)
        {
            // GetKey gives the cache key, and the local Generate function is passed as the
            // producer for that key.
            var infoCacheable = _cache.CacheDriverNotNull(
                IdentityListInfoCacheable.GetKey(request.IdentityListId),
                Generate);

            // IDs are hashes of the list text, so two different lists can map to one ID. For
            // example, a cached "A,B" requested as "A,C" under the same ID throws here.
            if (infoCacheable.IdentityList != request.IdentityList)
            {
                throw new InvalidOperationException("Collision between different identity lists was occurred. Please contact your administrator.");
            }

            return new Response(infoCacheable);

            IdentityListInfoCacheable Generate(ArrayList key)
            {
                // The new record's activity time is the current UTC time; Generate.Query may
                // return the stored row's values instead.
                var info = new IdentityListInfo
                {
                    IdentityListId = request.IdentityListId,
                    LastActivityTime = _systemClock.UtcNow.UtcDateTime,
                    IdentityList = request.IdentityList,
                };

                var generateRequest = new Application.IdentityList.InfoCacheable.Generate.Request(info);
                var generateResponse = _generateQuery.Ask(generateRequest);
                return generateResponse.IdentityListInfoCacheable;
            }
        }
    }
}
