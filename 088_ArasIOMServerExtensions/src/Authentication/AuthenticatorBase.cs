using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using Aras.Utils;

namespace Aras.IOM.ServerExtensions.Authentication
{
    /// <summary>
    /// Base for authenticators. Session login and logout are opt-in.
    /// </summary>
    internal abstract class AuthenticatorBase : IAuthenticator
    {
        public abstract void PreAuthenticate(HttpWebRequest request);

        public abstract void PreAuthenticate(HttpRequestMessageProperty requestMessageProperty);

        public abstract void PreAuthenticate(HttpRequestMessage requestMessage);

        public abstract List<IClientData> GetAuthHeaders();

        public abstract bool IsUnauthenticated(HttpWebResponse response);

        public abstract bool IsUnauthenticated(HttpResponseMessage response);

        public abstract void Authenticate(HttpWebRequest request);

        public abstract void Authenticate(HttpRequestMessageProperty requestMessageProperty);

        public abstract void Authenticate(HttpRequestMessage requestMessage);

        /// <summary>
        /// By default this throws NotSupportedException. Callers should check
        /// SupportsAuthorizationSession first. A subclass that reports true must override both
        /// LoginAsync and LogoutAsync.
        /// </summary>
        public virtual Task LoginAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new System.NotSupportedException("Authenticator does not support authorization server session.");
        }

        public virtual Task LogoutAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new System.NotSupportedException("Authenticator does not support authorization server session.");
        }

        public virtual bool SupportsAuthorizationSession
        {
            get
            {
                return false;
            }
        }
    }
}
