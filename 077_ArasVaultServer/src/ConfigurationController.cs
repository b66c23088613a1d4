/*
 * Builds authentication brokers for the vault server. The factory creates the library
 * AuthenticationBroker from a server URI, a cookie container and an authenticator, then wraps it
 * so callers get an IAuthenticationBroker they can dispose. The wrapper passes both
 * token-validation calls unchanged to the inner broker, and disposing the wrapper disposes that
 * inner broker once.
 */
using System.Net;
using Aras.IOM.ServerExtensions.Authentication;

namespace Aras.Vault.Server
{
    internal class AuthenticationBrokerFactory : IAuthenticationBrokerFactory
    {
        /// <inheritdoc cref="IAuthenticationBrokerFactory.CreateBroker"/>
        public IAuthenticationBroker CreateBroker(
            Uri uri,
            CookieContainer cookieContainer,
            IAuthenticator authenticator)
        {
            // The caller owns the returned wrapper, and disposing that wrapper is what disposes
            // the inner broker created here.
            return
                new WrappedAuthenticationBroker(
                    new Aras.IOM.ServerExtensions.AuthenticationBroker(uri, cookieContainer, authenticator));
        }
    }

    /// <summary>
    /// Adds the IDisposable interface to classes from refID which do not implement that interface
    /// </summary>
    internal class WrappedAuthenticationBroker : IAuthenticationBroker
    {
        private readonly Aras.IOM.ServerExtensions.AuthenticationBroker Client;
        /// <summary>
        /// Set after the first Dispose(bool) call, so later calls skip disposing the inner broker
        /// again.
        /// </summary>
        private bool _disposed;

        public WrappedAuthenticationBroker(Aras.IOM.ServerExtensions.AuthenticationBroker brokerClient)
        {
            this.Client = brokerClient;
        }

        /// <inheritdoc cref="IAuthenticationBroker.ValidateFileDownloadTokenAndPromote"/>
        public string ValidateFileDownloadTokenAndPromote(string fileToken, FileDownloadParameters param)
        {
            return this.Client.ValidateFileDownloadTokenAndPromote(fileToken, param);
        }

        /// <inheritdoc cref="IAuthenticationBroker.ValidateFileDownloadTokenAndPromoteAccessToken"/>
        public string ValidateFileDownloadTokenAndPromoteAccessToken(string fileToken, FileDownloadParameters param)
        {
            return this.Client.ValidateFileDownloadTokenAndPromoteAccessToken(fileToken, param);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                // The inner broker is disposed only on the explicit Dispose path, where disposing
                // is true, and not when this is called with false.
                if (disposing)
                {
                    this.Client.Dispose();
                }
            }
            this._disposed = true;
        }

        /// <inheritdoc cref="IDisposable.Dispose"/>
        public void Dispose()
        {
            // Do not change this code. Add clean up code to the Dispose(bool disposing) method.
            Dispose(true);
        }
    }
}
