/*
 * Turns an identity-list string into its ID and makes sure a record for it exists and is kept
 * active. The list is hashed by Id.Generate, and the ID and text go to InfoCacheable.Get, which
 * returns the cached record or creates it via the database and rejects hash collisions. The record
 * is then passed to Refresh, which may update its last activity time. The ID is returned whether
 * or not a refresh was written.
 */
using Aras.Server.Core;

namespace Aras.Server.Core.Application.IdentityList.Process
{
    internal class Query : IQuery<Request, Response>
    {
        private readonly Application.IdentityList.Id.Generate.Query _idGenerateQuery;
        private readonly Application.IdentityList.InfoCacheable.Get.Query _infoCacheableGetQuery;
        private readonly Application.IdentityList.LastActivityTime.Refresh.Command _refreshCommand;

        public Query(
            Application.IdentityList.Id.Generate.Query idGenerateQuery,
            Application.IdentityList.InfoCacheable.Get.Query infoCacheableGetQuery,
            Application.IdentityList.LastActivityTime.Refresh.Command refreshCommand)
        {
            _idGenerateQuery = idGenerateQuery;
            _infoCacheableGetQuery = infoCacheableGetQuery;
            _refreshCommand = refreshCommand;
        }

        public virtual Response Ask(Request request)
        {
            // The ID comes first because it is the cache key for the lookup below; the same text
            // always yields the same ID.
            string identityListId = GenerateIdentityListId(request.IdentityList);
            var identityListInfoCacheable = GetIdentityListInfoCacheable(identityListId, request.IdentityList);
            // Refresh needs the record returned by the lookup, so these steps cannot be reordered.
            RefreshLastActivityTime(identityListInfoCacheable);
            // The caller gets only the ID; the looked-up record is not returned.
            return new Response(identityListId);
        }

        private string GenerateIdentityListId(string identityList)
        {
            var generateIdQueryRequest = new Application.IdentityList.Id.Generate.Request(identityList);
            var generateIdQueryResponse = _idGenerateQuery.Ask(generateIdQueryRequest);
            return generateIdQueryResponse.GeneratedId;
        }

        private IdentityListInfoCacheable GetIdentityListInfoCacheable(string identityListId, string identityList)
        {
            var infoCacheableQueryRequest = new Application.IdentityList.InfoCacheable.Get.Request(identityListId, identityList);
            var infoCacheableQueryResponse = _infoCacheableGetQuery.Ask(infoCacheableQueryRequest);
            return infoCacheableQueryResponse.IdentityListInfoCacheable;
        }

        private void RefreshLastActivityTime(IdentityListInfoCacheable identityListInfoCacheable)
        {
            var refreshCommandRequest = new Application.IdentityList.LastActivityTime.Refresh.Request(identityListInfoCacheable);
            _refreshCommand.Execute(refreshCommandRequest);
        }
    }

    internal class Request
    {
        public string IdentityList { get; }

        public Request(string identityList)
        {
            IdentityList = identityList;
        }
    }

    internal class Response
    {
        public string IdentityListId { get; }

        public Response(string identityListId)
        {
            IdentityListId = identityListId;
        }
    }
}
