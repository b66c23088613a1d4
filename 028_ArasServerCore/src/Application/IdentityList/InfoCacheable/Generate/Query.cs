/*
 * Produces the cacheable record for an identity list from the database. With a read-write
 * connection it first tries to update the stored row's last activity time. If that returns
 * nothing, or the connection is not read-write, it creates the row when missing and reads it back.
 * The result is copied into a new IdentityListInfoCacheable.
 */
namespace Aras.Server.Core.Application.IdentityList.InfoCacheable.Generate
{
    internal class Query : IQuery<Request, Response>
    {
        private readonly Application.IdentityList.LastActivityTime.TryUpdate.Command _tryUpdateCommand;
        private readonly Application.IdentityList.CreateIfNotExists.Command _createIfNotExistsCommand;
        private readonly Application.IdentityList.Get.Query _getQuery;
        private readonly IDatabase _database;

        public Query(
            Application.IdentityList.LastActivityTime.TryUpdate.Command tryUpdateCommand,
            Application.IdentityList.CreateIfNotExists.Command createIfNotExistsCommand,
            Application.IdentityList.Get.Query getQuery,
            IDatabase database)
        {
            _tryUpdateCommand = tryUpdateCommand;
            _createIfNotExistsCommand = createIfNotExistsCommand;
            _getQuery = getQuery;
            _database = database;
        }

        public virtual Response Ask(Request request)
        {
            IdentityListInfo identityListInfo = null;
            // A connection with any other application intent skips the update and goes straight to
            // create-and-read.
            if (_database.InnDatabase.ApplicationIntent == Core.ApplicationIntent.ReadWrite)
            {
                identityListInfo = TryUpdate(request.IdentityListInfo);
            }

            // A null here means either that no update was attempted or that the update returned no
            // record.
            if (identityListInfo == null)
            {
                CreateIfNotExists(request.IdentityListInfo);
                // Reading back returns the row as stored, even if it existed already. A row still
                // missing at this point throws InnovatorServerException.
                identityListInfo = Get(request.IdentityListInfo.IdentityListId)
                    ?? throw new InnovatorServerException("Identity list should be present in DB.");
            }

            return new Response(ToInfoCacheable(identityListInfo));
        }

        private IdentityListInfo TryUpdate(IdentityListInfo identityListInfo)
        {
            // Sets IncludeIdentityListToSelect on the TryUpdate request; Refresh.Command leaves it
            // at its default of false.
            var includeRecordsToSelect = true;
            var response = _tryUpdateCommand.Execute(new Application.IdentityList.LastActivityTime.TryUpdate.Request(identityListInfo, includeRecordsToSelect));
            return response.IdentityListInfo;
        }

        private void CreateIfNotExists(IdentityListInfo identityListInfo)
        {
            // The info is passed with the in modifier, that is, by read-only reference.
            var createIfNotExistsRequest = new Application.IdentityList.CreateIfNotExists.Request(in identityListInfo);
            _createIfNotExistsCommand.Execute(createIfNotExistsRequest);
        }

        private IdentityListInfo Get(string identityListId)
        {
            var getRequest = new Application.IdentityList.Get.Request(identityListId);
            return _getQuery.Ask(getRequest).IdentityListInfo;
        }

        private static IdentityListInfoCacheable ToInfoCacheable(IdentityListInfo identityListInfo)
        {
            return new IdentityListInfoCacheable
            {
                IdentityListId = identityListInfo.IdentityListId,
                LastActivityTime = identityListInfo.LastActivityTime,
                IdentityList = identityListInfo.IdentityList,
            };
        }
    }
}
