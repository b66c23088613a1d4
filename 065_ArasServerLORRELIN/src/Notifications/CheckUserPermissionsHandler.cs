/*
 * Tells whether a user may get one secure message by running the SecureMessage table function with
 * the user's identities and evaluated environment attributes. The answer is true when the function
 * returns a row for that message id.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.Application.IdentityList;
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;
using Aras.Server.Security;

namespace Aras.Server.Lorrelin.Notifications
{
    internal sealed class CheckUserPermissionsHandler : IActionHandler<CheckUserPermissions, bool>
    {
        private readonly IInnovatorDatabase _db;
        private readonly ICacheIdentity _cacheIdentity;
        private readonly IEnvironmentAttributeModule _environmentAttribute;
        private readonly IGetIdentityListDb _identityListDbContainer;

        /// <summary>
        /// The 'can_get' argument fixes the permission that is checked, and null fills one argument
        /// this query leaves unset.
        /// </summary>
        private const string QuerySecureMessage = @"
SELECT id
FROM [secured].[SecureMessage]('can_get', @userIdentityList, @userIdentityListId, @userId, null, @environmentAttributes)
WHERE id = @messageId";

        public CheckUserPermissionsHandler(IDatabase database, ICacheIdentity _cacheIdentity, IEnvironmentAttributeModule _environmentAttribute, IGetIdentityListDb _identityListDbContainer)
        {
            _db = database.InnDatabase;
            this._cacheIdentity = _cacheIdentity;
            this._environmentAttribute = _environmentAttribute;
            this._identityListDbContainer = _identityListDbContainer;
        }

        public bool Invoke(CheckUserPermissions action)
        {
            var userId = action.UserId;
            var messageId = action.MessageId;
            var identitiesSqlList = IdentitiesManager.Create(_db, _cacheIdentity, userId).AllIdentitiesSqlList;
            // Strips the single quotes from the SQL-style identity list so it is passed to the
            // query as plain parameter text.
            identitiesSqlList = identitiesSqlList.Replace("'", string.Empty);

            var parameters = new InnovatorDBCommandParameterCollection();
            parameters.Add("@userIdentityList", InnovatorDataType.MultilingualString, identitiesSqlList);
            parameters.Add("@userId", InnovatorDataType.MultilingualString, userId);
            parameters.Add("@environmentAttributes", InnovatorDataType.MultilingualString, _environmentAttribute.SerializeEvaluatedEnvironmentAttributes());
            parameters.Add("@messageId", InnovatorDataType.Id, messageId);
            // The same quote-free list is used to look up the identity list id, so both parameters
            // describe one set of identities.
            parameters.Add("@userIdentityListId", InnovatorDataType.MultilingualString, _identityListDbContainer.GetIdentityListId(identitiesSqlList));

            // Any returned row means access; an empty result, with Eof at once, means no access.
            return !_db.ExecuteSelectCommand(QuerySecureMessage, parameters).Eof;
        }
    }
}
