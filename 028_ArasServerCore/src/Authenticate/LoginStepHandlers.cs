using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.Authentication;
using Aras.Server.Licensing;
using Aras.Server.Security;
using Aras.Server.Workflow.Abstractions.Internal.Users;

namespace Aras.Server.Core.Authenticate
{
    /// <summary>
    /// Logs the session on as the user of that login name, when the user exists and may log on and,
    /// unless an access token vouches for the user, its password hash is the one stored (checked by
    /// the stored procedure of the password check for the user just logged on, which the database's
    /// initialization makes ready). A refusal logs the session off again and tells neither which part
    /// failed; a password hashed with another algorithm than the server's is refused first, naming it.
    /// </summary>
    internal sealed class ValidateUserCredentialsHandler : IActionHandler<ValidateUserCredentials>
    {
        private readonly IDatabase _database;
        private readonly IInnovatorContext _context;
        private readonly IActionProcessor _actionProcessor;
        private readonly IDatabaseInitializer _databaseInitializer;
        private readonly IPasswordHashAlgorithmProvider _passwordHashAlgorithmProvider;

        public ValidateUserCredentialsHandler(IDatabase database, IInnovatorContext context, IActionProcessor actionProcessor, IDatabaseInitializer databaseInitializer, IPasswordHashAlgorithmProvider passwordHashAlgorithmProvider)
        {
            _database = database;
            _passwordHashAlgorithmProvider = passwordHashAlgorithmProvider;
            _databaseInitializer = databaseInitializer;
            _context = context;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(ValidateUserCredentials action)
        {
            var info = action.AuthenticateInfo;
            var token = info as TokenAuthenticateInfo;
            // A password hashed as the other algorithm's hashes are cannot match the stored hash.
            string algorithm = _passwordHashAlgorithmProvider.GetPasswordHashAlgorithm().HashAlgorithmName;
            if (token == null && info.UserPassword != null
                && (algorithm == "MD5" ? Aras.Cryptography.Hashes.Sha256.IsHash(info.UserPassword) : Aras.Cryptography.Hashes.Md5.IsHash(info.UserPassword)))
            {
                throw new IncompatiblePasswordHashAlgorithmException(algorithm);
            }

            var db = _database.InnDatabase;
            var parameters = new InnovatorDBCommandParameterCollection { { "@login_name", InnovatorDataType.String, info.UserName ?? string.Empty } };
            string userId = null;
            string loginName = null;
            using (var user = db.ExecuteSelectCommand("SELECT [ID],[LOGIN_NAME] FROM " + db.GetTableName("User") + " WHERE [LOGIN_NAME]=@login_name AND [LOGON_ENABLED]='1'", parameters))
            {
                if (!user.Eof)
                {
                    userId = user.GetValue<string>("ID");
                    loginName = user.GetValue<string>("LOGIN_NAME");
                }
            }

            if (userId != null && token == null)
            {
                _databaseInitializer.Initialize(_database.Id);
            }

            LogonUserInfo.SetUser(_context.Session, userId, loginName, info.UserPassword, token?.AuthenticationType ?? "local", info.Scope);
            if (userId == null || (token == null && !_actionProcessor.Process(new ValidateUser("password", info.UserPassword))))
            {
                LogonUserInfo.SetUser(_context.Session, null, null, null, null, null);
                throw new InnovatorServerException("Authentication failed for " + info.UserName + ".");
            }
        }
    }

    /// <summary>
    /// Gives the session the identities of the user just logged on (kept in the session); a user who
    /// holds no alias identity cannot log on.
    /// </summary>
    internal sealed class CheckIdentitiesListHandler : IActionHandler<CheckIdentitiesList>
    {
        private readonly PermissionsProvider _permissionsProvider;
        private readonly IDatabase _database;
        private readonly ILogonUserInfo _logonUserInfo;

        public CheckIdentitiesListHandler(PermissionsProvider permissionsProvider, IDatabase database, ILogonUserInfo logonUserInfo)
        {
            _permissionsProvider = permissionsProvider;
            _database = database;
            _logonUserInfo = logonUserInfo;
        }

        public void Invoke(CheckIdentitiesList action)
        {
            var permissions = _permissionsProvider.SetPermissions(_database.InnDatabase, _logonUserInfo.ArasUserId);
            if (permissions == null || permissions.AliasIdentitiesList.Count == 0)
            {
                throw new InnovatorServerException("Authentication failed for " + action.AuthenticateInfo.UserName + ": the user has no identity.");
            }
        }
    }

    /// <summary>
    /// A user needs a concurrent licence unless the user is the vault administrator or holds the
    /// root or administrators identity (the user type ValidateUser answers as "admin").
    /// </summary>
    internal sealed class CheckConcurrentLicenseNeededHandler : IActionHandler<CheckConcurrentLicenseNeeded, bool>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly ISecurityPermissions _securityPermissions;

        public CheckConcurrentLicenseNeededHandler(IActionProcessor actionProcessor, ILogonUserInfo logonUserInfo, ISecurityPermissions securityPermissions)
        {
            _actionProcessor = actionProcessor;
            _logonUserInfo = logonUserInfo;
            _securityPermissions = securityPermissions;
        }

        public bool Invoke(CheckConcurrentLicenseNeeded action)
        {
            return !string.Equals(_logonUserInfo.ArasUser, _actionProcessor.Process(new GetVAdminName()), StringComparison.OrdinalIgnoreCase)
                && !_securityPermissions.UserHasRootOrAdminIdentity();
        }
    }

    /// <summary>
    /// Consumes a concurrent user licence of the licence service for the new session; its refusal
    /// refuses the login.
    /// </summary>
    internal sealed class CheckConcurrentLicenseCountHandler : IActionHandler<CheckConcurrentLicenseCount>
    {
        internal const string ConcurrentUserFeatureName = "Aras.ConcurrentUser";

        private readonly ILicenseManager _licenseManager;

        public CheckConcurrentLicenseCountHandler(ILicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
        }

        public void Invoke(CheckConcurrentLicenseCount action)
        {
            _licenseManager.ConsumeLicense(ConcurrentUserFeatureName);
        }
    }

    /// <summary>The login name the vault servers and the agents log on with.</summary>
    internal sealed class GetVAdminNameHandler : IActionHandler<GetVAdminName, string>
    {
        public string Invoke(GetVAdminName action) => "vadmin";
    }

    /// <summary>Whether the item type of that name has a property of that name.</summary>
    internal sealed class DoesItemTypeHavePropertyHandler : IActionHandler<DoesItemTypeHaveProperty, bool>
    {
        private readonly IDatabase _database;

        public DoesItemTypeHavePropertyHandler(IDatabase database)
        {
            _database = database;
        }

        public bool Invoke(DoesItemTypeHaveProperty action)
        {
            var db = _database.InnDatabase;
            var parameters = new InnovatorDBCommandParameterCollection
            {
                { "@item_type", InnovatorDataType.String, action.ItemTypeNm },
                { "@property", InnovatorDataType.String, action.PropNm },
            };
            using var property = db.ExecuteSelectCommand("SELECT p.[ID] FROM " + db.GetTableName("Property") + " p INNER JOIN " + db.GetTableName("ItemType")
                + " t ON p.[SOURCE_ID]=t.[ID] WHERE t.[NAME]=@item_type AND p.[NAME]=@property", parameters);
            return !property.Eof;
        }
    }

    /// <summary>A login that validates the user records the date on the user, where the User item type has its last_login_date.</summary>
    internal sealed class UpdateUserLastLoginDateHandler : IActionHandler<UpdateUserLastLoginDate>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly IDatabase _database;
        private readonly ILogonUserInfo _logonUserInfo;

        public UpdateUserLastLoginDateHandler(IActionProcessor actionProcessor, IDatabase database, ILogonUserInfo logonUserInfo)
        {
            _actionProcessor = actionProcessor;
            _database = database;
            _logonUserInfo = logonUserInfo;
        }

        public void Invoke(UpdateUserLastLoginDate action)
        {
            if (action.Options.IsValidateUserAction && _actionProcessor.Process(new DoesItemTypeHaveProperty("User", "last_login_date")))
            {
                var db = _database.InnDatabase;
                db.ExecuteSQL("UPDATE " + db.GetTableName("User") + " SET [LAST_LOGIN_DATE]=@now WHERE [ID]=@id", new InnovatorDBCommandParameterCollection
                {
                    { "@now", InnovatorDataType.Date, DateTime.UtcNow },
                    { "@id", InnovatorDataType.String, _logonUserInfo.ArasUserId },
                });
            }
        }
    }

    /// <summary>Gives the session a new session id, and an active user when one is required.</summary>
    internal sealed class InitializeNewSessionHandler : IActionHandler<InitializeNewSession>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly IInnovatorContext _context;
        private readonly IGuidModule _guid;

        public InitializeNewSessionHandler(IActionProcessor actionProcessor, IInnovatorContext context, IGuidModule guid)
        {
            _actionProcessor = actionProcessor;
            _context = context;
            _guid = guid;
        }

        public void Invoke(InitializeNewSession action)
        {
            var sessionId = _guid.NewId();
            _context.Session.ArasSessionId = sessionId;
            if (action.CreateActiveUserRequired)
            {
                _actionProcessor.Process(new NewActiveUser(sessionId, action.AuthInfo));
            }
        }
    }

    /// <summary>The session's row of the ActiveUser item type: the user, the session id and its last activity.</summary>
    internal sealed class NewActiveUserHandler : IActionHandler<NewActiveUser>, IActionHandler<SetLastActivityTime>
    {
        private readonly IDatabase _database;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IGuidModule _guid;
        private readonly ICacheItemType _cacheItemType;

        public NewActiveUserHandler(IDatabase database, ILogonUserInfo logonUserInfo, IGuidModule guid, ICacheItemType cacheItemType)
        {
            _database = database;
            _logonUserInfo = logonUserInfo;
            _guid = guid;
            _cacheItemType = cacheItemType;
        }

        public void Invoke(NewActiveUser action)
        {
            var db = _database.InnDatabase;
            var id = _guid.NewId();
            db.ExecuteSQL("INSERT INTO " + db.GetTableName("ActiveUser")
                + " ([ID],[CONFIG_ID],[ITEMTYPE],[KEYED_NAME],[IS_CURRENT],[GENERATION],[CREATED_ON],[CREATED_BY_ID],[LOGIN_NAME],[USER_ID],[ARAS_SESSION_ID],[LAST_ACTIVITY_TIME])"
                + " VALUES (@id,@id,@item_type,@login_name,'1',1,@now,@user_id,@login_name,@user_id,@session_id,@now)",
                new InnovatorDBCommandParameterCollection
                {
                    { "@id", InnovatorDataType.String, id },
                    { "@item_type", InnovatorDataType.String, _cacheItemType.GetItemTypeId("ActiveUser") },
                    { "@login_name", InnovatorDataType.String, _logonUserInfo.ArasUser },
                    { "@user_id", InnovatorDataType.String, _logonUserInfo.ArasUserId },
                    { "@session_id", InnovatorDataType.String, action.ArasSessionId },
                    { "@now", InnovatorDataType.Date, DateTime.UtcNow },
                });
        }

        public void Invoke(SetLastActivityTime action)
        {
            var db = _database.InnDatabase;
            db.ExecuteSQL("UPDATE " + db.GetTableName("ActiveUser") + " SET [LAST_ACTIVITY_TIME]=@now WHERE [ARAS_SESSION_ID]=@session_id", new InnovatorDBCommandParameterCollection
            {
                { "@now", InnovatorDataType.Date, DateTime.UtcNow },
                { "@session_id", InnovatorDataType.String, action.ArasSessionId },
            });
        }
    }
}
