/*
 * Provides maps from identity ids to user ids and from user ids to identity ids. The optional
 * flag, false by default, excludes users unable to log in.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl
{
    internal interface IUserIdentityProvider
    {
        IReadOnlyDictionary<string, ISet<string>> GetIdentityIdWithRelatedUserIds(bool excludeUsersUnableToLogin = false);

        IReadOnlyDictionary<string, ISet<string>> GetUserIdWithRelatedIdentityIds(bool excludeUsersUnableToLogin = false);
    }
}
