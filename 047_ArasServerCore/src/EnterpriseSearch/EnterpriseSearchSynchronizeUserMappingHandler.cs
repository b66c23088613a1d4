/*
 * Adds an ES_UserMapping item for every user that has no mapping row yet. Main creates the
 * Innovator connection and the database handle. GetNewUserIds then finds the unmapped user ids
 * with SQL, and UpdateUserMapping sends them as AML add requests in batches while running under
 * the ES administrator identity. Both helpers rely on the fields that Main sets first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using Aras.IOM;
using Aras.IOME;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.EnterpriseSearch
{
    internal class EnterpriseSearchSynchronizeUserMappingHandler : IInternalMethod
    {
        /// <summary>
        /// Maximum number of add items sent in one AML request.
        /// </summary>
        private const int Paging = 100;

        private readonly IDatabase _database;
        private readonly IServerConnection _serverConnection;
        private Innovator _innovator;
        private InnovatorDatabase _innovatorDatabase;
        private readonly ISecurityPermissions _secPermissions;

        public EnterpriseSearchSynchronizeUserMappingHandler(IDatabase database, IServerConnection serverConnection, ISecurityPermissions secPermissions)
        {
            _database = database;
            _serverConnection = serverConnection;
            _secPermissions = secPermissions;
        }


        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            _innovator = new Innovator(_serverConnection);
            _innovatorDatabase = _database.InnDatabase;


            List<string> userIds = GetNewUserIds();

            if (userIds.Any())
                UpdateUserMapping(userIds);
        }

        /// <summary>
        /// Updates ES_UserMapping table
        /// </summary>
        private void UpdateUserMapping(List<string> userIds)
        {
            if (userIds == null || userIds.Count == 0) return;
            // The identity grant lasts until the using block disposes it, so it covers every
            // batch.
            using (_secPermissions.GrantIdentity(SysIdentities.EsAdministrator))
            {
                for(var i = 0; i < userIds.Count; i += Paging)
                {
                    // With 250 ids, i takes the values 0, 100 and 200, and the ranges hold 100,
                    // 100 and 50 ids.
                    var lst = userIds.GetRange(i, Math.Min(Paging, userIds.Count - i));
                    var query = new StringBuilder("<AML>");
                    foreach (var id in lst)
                    {
                        // SecurityElement.Escape turns XML special characters in the id into
                        // entities, so the AML stays well formed.
                        query.Append(
                            string.Format(CultureInfo.InvariantCulture,
                                "<Item type='ES_UserMapping' action='add'><user_id>{0}</user_id></Item>",
                                SecurityElement.Escape(id))
                        );
                    }
                    query.Append("</AML>");
                    _innovator.applyAML(query.ToString());
                }
            }               
        }

        /// <summary>
        /// Returns list of user id's, which are missing in ES_UserMapping
        /// </summary>
        /// <returns></returns>
        private List<string> GetNewUserIds()
        {
            var userIds = new List<string>();
            try
            {
                // The left join keeps users with no matching USER_ID row, and the IS NULL filter
                // then selects only those users.
                var userQuery = "SELECT [USER].ID FROM innovator.[USER] LEFT JOIN innovator.ES_USERMAPPING ON [USER].ID = USER_ID WHERE USER_ID IS NULL";
                var userDataSet = _innovatorDatabase.ExecuteSelectCommand(userQuery);
                while (!userDataSet.Eof)
                {
                    string idValue = userDataSet.GetValue<string>("ID");
                    userIds.Add(idValue);
                    userDataSet.MoveNext();
                }
            }
            catch
            {
                // Any failure while querying or reading rows is replaced by this exception with a
                // fixed message.
                throw new InnovatorServerException("Unable to find missing users in user mapping.");
            }
            return userIds;
        }
    }
}
