/*
 * Defines action records that pair each request with its result type, plus one handler for
 * GetIdentityDataFromDb. The handler binds the action's SourceId as a string parameter, runs one
 * fixed select through the Innovator database and returns the data set unread.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.LORRELIN
{
    internal sealed record GetNewMentionIdentities(IContextState RequestState)
        : IAction<string[]>;

    internal sealed record ResolveTargetedUsersAfterUpdateAction(XmlDocument InDom, XmlDocument OutDom) : IAction;

    internal sealed record ReadIsAliasIdentityFromVisibilityFilter(IInnovatorDataSet DataSet)
        : IAction<IEnumerable<string>>;

    ///<summary>
    /// Handler for GetIdentityDataFromDb action.
    /// </summary>
    internal sealed class GetIdentityDataFromDbHandler(
        IDatabase database
    ) : IActionHandler<GetIdentityDataFromDb, IInnovatorDataSet>
    {
        /// <summary>
        /// Keeps only filter rows whose related identity is an alias and which are not marked as
        /// creator; the join also drops rows whose RELATED_ID has no matching identity.
        /// </summary>
        private const string QueryAliasIdentitySecureMessageVisibilityFilter = @"
SELECT smvf.RELATED_ID
FROM [SECUREMESSAGEVISIBILITYFILTER] smvf
JOIN [IDENTITY] ident on smvf.RELATED_ID = ident.ID
WHERE ident.IS_ALIAS = 1 and smvf.IS_CREATOR = 0 and smvf.SOURCE_ID = @sourceId";


        private readonly IDatabase _database = database;
        public IInnovatorDataSet Invoke(GetIdentityDataFromDb action)
        {
            var sourceId = action.SourceId;
            // The source id reaches the query only through the @sourceId parameter, typed as a
            // string, so its text is never spliced into the SQL.
            var @params = new InnovatorDBCommandParameterCollection
            {
                { "@sourceId", InnovatorDataType.String, sourceId }
            };

            InnovatorDatabase innovatorDb = _database.InnDatabase;

            IInnovatorDataSet dataSet = innovatorDb.ExecuteSelectCommand(
                QueryAliasIdentitySecureMessageVisibilityFilter,
                @params
            );

            return dataSet;
        }
    }

    internal sealed record GetIdentityDataFromDb(string SourceId)
        : IAction<IInnovatorDataSet>;

    internal sealed record GetTargetIdentities(string ItemId, string ItemConfigId, string CreatedById) : IAction<IList<string>>;
}
