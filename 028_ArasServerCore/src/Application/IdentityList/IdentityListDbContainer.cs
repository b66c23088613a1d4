/*
 * Holds the identity-list ID for the current identity set and resolves IDs for arbitrary lists.
 * SetIdentityList runs the list through Process.Query (hash, cached record lookup, activity
 * refresh), stores the resulting ID, then runs ClearExpired.Command. GetIdentityListId first
 * passes the text through ConvertListToValid.Query and processes the result, without touching
 * CurrentIdentityListId or clearing expired lists.
 */
using Aras.Server.Core;
using Aras.Server.Core.Application.IdentityList;
using Aras.Server.Core.Application.IdentityList.ClearExpired;
using Aras.Server.Core.Application.IdentityList.Id.ConvertListToValid;
using Aras.Server.Core.Application.IdentityList.Process;
using System.Collections.Concurrent;

namespace Aras.Server.Core.Application.IdentityList
{
    /// <summary>
    /// The attribute names the process cache segment and
    /// IdentityListInfoCacheable.GetItemTypeDependencies, the item-type region used by the cached
    /// identity-list records.
    /// </summary>
    [CacheDependency(CacheSegmentType.Process, typeof(IdentityListInfoCacheable), nameof(IdentityListInfoCacheable.GetItemTypeDependencies))]
    internal class IdentityListDbContainer : IIdentityListDbContainer, ISetIdentityListDb, IGetIdentityListDb
    {
        private readonly Process.Query _processQuery;
        private readonly ClearExpired.Command _clearExpiredCommand;
        private readonly Id.ConvertListToValid.Query _convertIdListToValidQuery;

        public IdentityListDbContainer(
            Process.Query processQuery,
            ClearExpired.Command clearExpiredCommand,
            Id.ConvertListToValid.Query convertIdListToValidQuery)
        {
            // Arguments are stored without null checks, so a null handler only fails when first
            // used.
            _processQuery = processQuery;
            _clearExpiredCommand = clearExpiredCommand;
            _convertIdListToValidQuery = convertIdListToValidQuery;
        }

        /// <summary>
        /// Null until the first SetIdentityList call.
        /// </summary>
        public string CurrentIdentityListId { get; private set; }

        public void SetIdentityList(string identitiesList)
        {
            var identityListId = ProcessIdentityList(identitiesList);
            // The ID is stored before expired lists are cleared, so a failure while clearing still
            // leaves the new ID in place.
            CurrentIdentityListId = identityListId;
            ClearExpiredIdentityLists();
        }

        public string GetIdentityListId(string identityList)
        {
            var validIdentityList = ConvertIdListToValid(identityList);
            return ProcessIdentityList(validIdentityList);
        }

        private string ProcessIdentityList(string identityList)
        {
            var request = new Process.Request(identityList);
            return _processQuery.Ask(request).IdentityListId;
        }

        private void ClearExpiredIdentityLists()
        {
            _clearExpiredCommand.Execute();
        }

        private string ConvertIdListToValid(string identityList)
        {
            var request = new Application.IdentityList.Id.ConvertListToValid.Request(identityList);
            return _convertIdListToValidQuery.Ask(request).IdentityList;
        }
    }
}
