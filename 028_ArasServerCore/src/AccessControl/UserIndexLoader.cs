/*
 * Reads the user-id-to-index mapping from the ES_USERMAPPING table, after first running the server
 * method ES_SynchronizeUserMappingHandler on every call.
 */
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl
{
    internal class UserIndexLoader : IUserIndexLoader
    {
        private readonly Innovator _innovator;
        private readonly InnovatorDatabase _innDatabase;

        public UserIndexLoader(IServerConnection serverConnection, IDatabase database)
        {
            _innovator = new Innovator(serverConnection);
            _innDatabase = database.InnDatabase;
        }

        public Dictionary<string, int> GetUserMappingFromDb()
        {
            UpdateUserIndexMapping();

            var userIdToUserIndexMap = new Dictionary<string, int>();

            const string queryTemplate = "SELECT USER_ID,USER_INDEX FROM innovator.[ES_USERMAPPING]";

            var userMappingFromDb = _innDatabase.ExecuteSelectCommand(queryTemplate);

            foreach (var row in userMappingFromDb.Enumerate())
            {
                var userId = row.GetValue<string>("USER_ID");

                // Rows whose USER_INDEX does not parse as an integer are skipped; a repeated
                // USER_ID would make Add throw.
                if (int.TryParse(row.GetValue<string>("USER_INDEX"), out var userIndex))
                {
                    userIdToUserIndexMap.Add(userId, userIndex);
                }
            }

            return userIdToUserIndexMap;
        }

        private void UpdateUserIndexMapping()
        {
            _innovator.applyMethod("ES_SynchronizeUserMappingHandler", string.Empty);
        }
    }
}
