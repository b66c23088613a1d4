/*
 * Writes a newer last activity time for a cached identity list when the configured interval has
 * passed and the connection is read-write. It validates the request, reads the clock once and asks
 * IsNowTimeToUpdate. It then sends a fresh IdentityListInfo stamped with that time to
 * TryUpdate.Command and copies the time TryUpdate returns back onto the cacheable object it was
 * given. Nothing is written or changed when either condition fails.
 */
using System;

namespace Aras.Server.Core.Application.IdentityList.LastActivityTime.Refresh
{
    internal class Command : ICommand<Request>
    {
        private readonly Validate _validate;
        private readonly Application.IdentityList.LastActivityTime.IsNowTimeToUpdate.Query _isNowTimeToUpdateQuery;
        private readonly Application.IdentityList.LastActivityTime.TryUpdate.Command _tryUpdateCommand;
        private readonly ISystemClock _systemClock;
        private readonly IDatabase _database;

        public Command(
            Validate validate,
            Application.IdentityList.LastActivityTime.IsNowTimeToUpdate.Query isNowTimeToUpdateQuery,
            Application.IdentityList.LastActivityTime.TryUpdate.Command tryUpdateCommand,
            ISystemClock systemClock,
            IDatabase database)
        {
            _validate = validate;
            _isNowTimeToUpdateQuery = isNowTimeToUpdateQuery;
            _tryUpdateCommand = tryUpdateCommand;
            _systemClock = systemClock;
            _database = database;
        }

        public virtual void Execute(Request request)
        {
            _validate.Ask(request);

            // One clock reading is used both for the interval check and as the new activity time,
            // so the two always agree.
            var currentUtcTime = _systemClock.UtcNow.UtcDateTime;
            var originalIdentityListInfo = request.IdentityListInfoCacheable;
            // The interval check runs first, and with && the intent check is skipped when it is
            // not yet time.
            if (IsNowTimeToUpdate(originalIdentityListInfo.LastActivityTime, currentUtcTime)
                && _database.InnDatabase.ApplicationIntent == Core.ApplicationIntent.ReadWrite)
            {
                var identityListInfo = TryUpdate(request, currentUtcTime);
                // The passed IdentityListInfoCacheable is changed in place, so holders of the same
                // object see the time TryUpdate returned, which is not necessarily currentUtcTime.
                UpdateOriginalIdentityInfo(originalIdentityListInfo, identityListInfo.LastActivityTime);
            }
        }

        private bool IsNowTimeToUpdate(DateTime lastActivityTime, DateTime currentTime)
        {
            var isNowTimeToUpdateQueryRequest = new Application.IdentityList.LastActivityTime.IsNowTimeToUpdate.Request(lastActivityTime, currentTime);
            var isNowTimeToUpdateQueryResponse = _isNowTimeToUpdateQuery.Ask(isNowTimeToUpdateQueryRequest);
            return isNowTimeToUpdateQueryResponse.IsNowTimeToUpdate;
        }

        private IdentityListInfo TryUpdate(Request request, DateTime currentTime)
        {
            var identityListInfoToUpdate = IdentityListInfoToUpdate(request.IdentityListInfoCacheable, currentTime);
            // IncludeIdentityListToSelect is left at its default of false here.
            var update = _tryUpdateCommand.Execute(new Application.IdentityList.LastActivityTime.TryUpdate.Request(identityListInfoToUpdate));
            return update.IdentityListInfo;
        }

        private static IdentityListInfo IdentityListInfoToUpdate(IdentityListInfoCacheable identityListInfoCacheable, DateTime lastActivityTime)
        {
            // A new object is built so the cacheable instance is not touched until TryUpdate has
            // answered.
            return new IdentityListInfo
            {
                IdentityListId = identityListInfoCacheable.IdentityListId,
                LastActivityTime = lastActivityTime,
                IdentityList = identityListInfoCacheable.IdentityList,
            };
        }

        private static void UpdateOriginalIdentityInfo(IdentityListInfoCacheable identityListInfoCacheable, DateTime lastActivityTimeToUpdate)
        {
            identityListInfoCacheable.LastActivityTime = lastActivityTimeToUpdate;
        }
    }

    internal class Request
    {
        public IdentityListInfoCacheable IdentityListInfoCacheable { get; }

        public Request(IdentityListInfoCacheable identityListInfoCacheable)
        {
            IdentityListInfoCacheable = identityListInfoCacheable;
        }
    }
}
