using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.Authentication
{
    /// <summary>
    /// The user the session is logged on as, kept in the session by the login (its database is the
    /// one the request's database step keeps there).
    /// </summary>
    internal sealed class LogonUserInfo : ILogonUserInfo
    {
        private const string UserIdKey = "UserID";
        private const string UserNameKey = "UserName";
        private const string UserPasswordKey = "UserPassword";
        private const string AuthenticationTypeKey = "AuthenticationType";
        private const string ApiKeyScopeKey = "ApiKeyScope";

        private readonly IInnovatorContext _context;

        public LogonUserInfo(IInnovatorContext context)
        {
            _context = context;
        }

        public string ArasUserId => _context.Session[UserIdKey] as string;

        public string ArasUser => _context.Session[UserNameKey] as string;

        public string ArasUserPassword => _context.Session[UserPasswordKey] as string;

        public string ArasDataBaseName => _context.Session["DatabaseName"] as string;

        public string ArasAuthenticationType => _context.Session[AuthenticationTypeKey] as string;

        public string ArasApiKeyScope => _context.Session[ApiKeyScopeKey] as string;

        /// <summary>Logs the session on as the user; a null user id logs it off.</summary>
        internal static void SetUser(IInnovatorSession session, string userId, string userName, string password, string authenticationType, string apiKeyScope)
        {
            session[UserIdKey] = userId;
            session[UserNameKey] = userName;
            session[UserPasswordKey] = password;
            session[AuthenticationTypeKey] = authenticationType;
            session[ApiKeyScopeKey] = string.IsNullOrEmpty(apiKeyScope) ? null : apiKeyScope;
        }
    }
}
