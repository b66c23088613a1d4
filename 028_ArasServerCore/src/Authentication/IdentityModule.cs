using System.Xml;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Licensing;

namespace Aras.Server.Core
{
    /// <summary>The identities of users and of an item's roles, from the identity cache.</summary>
    internal sealed class IdentityModule : IIdentityModule
    {
        private readonly ICacheIdentity _cacheIdentity;
        private readonly ILogonUserInfo _logonUserInfo;

        public IdentityModule(ICacheIdentity cacheIdentity, ILogonUserInfo logonUserInfo)
        {
            _cacheIdentity = cacheIdentity;
            _logonUserInfo = logonUserInfo;
        }

        /// <summary>
        /// Owner and Manager stand for the identity the item is owned or managed by, Creator for the
        /// alias identity of the user who created it; any other name, or a role the item leaves
        /// empty, stands for itself.
        /// </summary>
        public string GetSystemIdentity(string identityName, XmlElement item)
        {
            string property = identityName switch
            {
                "Owner" => "owned_by_id",
                "Manager" => "managed_by_id",
                "Creator" => "created_by_id",
                _ => null,
            };
            string value = property == null || item == null ? null : XmlItem.GetItemProperty(item, property);
            if (string.IsNullOrEmpty(value))
            {
                return identityName;
            }

            string identityId = property == "created_by_id" ? GetIdentityIdByUserId(value) : value;
            return _cacheIdentity.GetIdentityInfo(CriteriaType.Id, identityId, true)?.Name ?? identityName;
        }

        public string GetIdentityIdByUserId(string userId)
        {
            return UserAliases(userId).FirstOrDefault();
        }

        public string GetUserAliases(string userId)
        {
            return string.Join(",", UserAliases(string.IsNullOrEmpty(userId) ? _logonUserInfo.ArasUserId : userId));
        }

        private IEnumerable<string> UserAliases(string userId)
        {
            return _cacheIdentity.GetAliases().ByRelatedId.Values.SelectMany(aliases => aliases)
                .Where(alias => string.Equals(alias.SourceId, userId, StringComparison.OrdinalIgnoreCase))
                .Select(alias => alias.RelatedId);
        }
    }

    /// <summary>The server hashes user passwords with MD5, as the stored passwords and the clients' hashes are.</summary>
    internal sealed class PasswordHashAlgorithmProvider : IPasswordHashAlgorithmProvider
    {
        public PasswordHashAlgorithm GetPasswordHashAlgorithm() => new PasswordHashAlgorithm("MD5");
    }

    /// <summary>
    /// Ends the session: its active user goes, the licences it holds are given up, and the session
    /// is cleared.
    /// </summary>
    internal sealed class LogoffModule : ILogoffModule
    {
        private readonly IInnovatorContext _context;
        private readonly IDatabase _database;
        private readonly ILicenseStorage _licenseStorage;

        public LogoffModule(IInnovatorContext context, IDatabase database, ILicenseStorage licenseStorage)
        {
            _context = context;
            _database = database;
            _licenseStorage = licenseStorage;
        }

        public void Logoff()
        {
            var session = _context.Session;
            var sessionId = session.ArasSessionId;
            session.Abandon(() =>
            {
                if (sessionId != null)
                {
                    var db = _database.InnDatabase;
                    db.ExecuteSQL("DELETE FROM " + db.GetTableName("ActiveUser") + " WHERE [ARAS_SESSION_ID]=@session_id",
                        new InnovatorDBCommandParameterCollection { { "@session_id", InnovatorDataType.String, sessionId } });
                    _licenseStorage.ReleaseAllLicenses(sessionId);
                }
            }).GetAwaiter().GetResult();
        }
    }
}
