using System;
using System.Net;
using System.Net.Http;
using System.Xml;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions.Authentication;

namespace Aras.IOM
{
    /// <summary>
    /// A connection over HTTP. The credentials go in the headers the server reads: DATABASE, and
    /// either AUTHUSER and AUTHPASSWORD (URL-encoded), or a bearer token from a token provider or
    /// an authenticator. LOCALE and TIMEZONE_NAME go along when given.
    /// </summary>
    public class HttpServerConnection : ServerConnectionBase
    {
        private readonly string _database;
        private readonly string _userName;
        private readonly string _password;
        private readonly string _culture;
        private readonly string _timeZone;
        private readonly IAuthenticator _authenticator;
        private readonly ITokenProvider _tokenProvider;
        private readonly ProtocolInfo _protocolInfo;
        private string _token;
        private string _userId;
        private string _loginDatabase;

        public HttpServerConnection(string innovatorServerUrl, string database, string userName, string password, string culture, string timeZone)
            : this(innovatorServerUrl, database, culture, timeZone)
        {
            _userName = userName;
            _password = password;
        }

        /// <summary>
        /// The token names the database, so no DATABASE header is sent.
        /// </summary>
        public HttpServerConnection(string innovatorServerUrl, ITokenProvider tokenProvider, ProtocolType protocolType, string culture, string timeZone)
            : this(innovatorServerUrl, null, culture, timeZone)
        {
            _tokenProvider = tokenProvider ?? throw new ArgumentNullException(nameof(tokenProvider));
            _protocolInfo = ProtocolInfo.Get(protocolType);
        }

        public HttpServerConnection(string innovatorServerUrl, string database, IAuthenticator authenticator, string culture, string timeZone)
            : this(innovatorServerUrl, database, culture, timeZone)
        {
            _authenticator = authenticator ?? throw new ArgumentNullException(nameof(authenticator));
        }

        private HttpServerConnection(string innovatorServerUrl, string database, string culture, string timeZone) : base(innovatorServerUrl)
        {
            _database = database;
            _culture = culture;
            _timeZone = timeZone;
        }

        /// <summary>
        /// When set, an action refused as unauthenticated is sent once more with a fresh token.
        /// </summary>
        public bool AutoReloginOnSessionError { get; set; }

        public override string getUserID()
        {
            return _userId;
        }

        /// <summary>
        /// The database given, or else the one the login's reply names (a token names its own).
        /// </summary>
        public override string GetDatabaseName()
        {
            return _database ?? _loginDatabase;
        }

        /// <summary>The session's i18n context from the login's reply; null before a login.</summary>
        internal I18NSessionContext I18NContext { get; private set; }

        /// <summary>
        /// Validates the user on the server and keeps the user's id, database and i18n context; the
        /// reply is returned, a fault included.
        /// </summary>
        public Item Login()
        {
            var inDom = new XmlDocument();
            inDom.LoadXml("<Item/>");
            var outDom = new XmlDocument();
            CallAction("ValidateUser", inDom, outDom);
            var result = new Item(this, outDom);
            if (!result.isError())
            {
                _userId = outDom.SelectSingleNode(Item.XPathResult + "/id")?.InnerText;
                _loginDatabase = outDom.SelectSingleNode(Item.XPathResult + "/database")?.InnerText;
                I18NContext = new I18NSessionContext(outDom.SelectSingleNode(Item.XPathResult + "/i18nsessioncontext") as XmlElement);
            }
            return result;
        }

        public void Logout()
        {
            var inDom = new XmlDocument();
            inDom.LoadXml("<logoff skip_unlock=\"1\"/>");
            CallAction("Logoff", inDom, new XmlDocument());
            _userId = null;
        }

        protected override void AddCredentials(HttpRequestMessage request, bool renew)
        {
            if (!string.IsNullOrEmpty(_database))
            {
                request.Headers.Add("DATABASE", WebUtility.UrlEncode(_database));
            }
            if (!string.IsNullOrEmpty(_culture))
            {
                request.Headers.Add("LOCALE", _culture);
            }
            if (!string.IsNullOrEmpty(_timeZone))
            {
                request.Headers.Add("TIMEZONE_NAME", _timeZone);
            }
            if (_authenticator != null)
            {
                if (renew)
                {
                    _authenticator.Authenticate(request);
                }
                else
                {
                    _authenticator.PreAuthenticate(request);
                }
            }
            else if (_tokenProvider != null)
            {
                if (renew || _token == null)
                {
                    _token = _tokenProvider.GetAccessTokenAsync().GetAwaiter().GetResult();
                }
                request.Headers.TryAddWithoutValidation(_protocolInfo.AuthorizationHeader, "Bearer " + _token);
            }
            else
            {
                request.Headers.Add("AUTHUSER", WebUtility.UrlEncode(_userName));
                request.Headers.Add("AUTHPASSWORD", WebUtility.UrlEncode(_password));
            }
        }

        protected override bool IsUnauthenticated(HttpResponseMessage response)
        {
            if (_authenticator != null)
            {
                return _authenticator.IsUnauthenticated(response);
            }
            return (int)response.StatusCode == (_protocolInfo ?? ProtocolInfo.Standard).UnauthorizedStatusCode;
        }

        protected override bool CanRenewCredentials => AutoReloginOnSessionError && (_authenticator != null || _tokenProvider != null);
    }
}
