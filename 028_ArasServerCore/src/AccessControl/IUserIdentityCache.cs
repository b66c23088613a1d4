using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>
    /// Maps users to the identities they hold and identities to the users who hold them.
    /// </summary>
    internal interface IUserIdentityCache
    {
        ISet<string> GetIdentityIdsByUserId(string userId, bool excludeUsersUnableToLogon = false);

        ISet<string> GetUserIdsByIdentityId(string identityId, bool excludeUsersUnableToLogon = false);
    }
}
