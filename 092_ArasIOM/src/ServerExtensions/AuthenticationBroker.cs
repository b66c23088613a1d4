/*
 * Wraps the generated AuthenticationBroker SOAP client for one Innovator server. The constructor
 * builds the service URL, a BasicHttpBinding whose security follows the URL scheme, an optional
 * client certificate, and an endpoint behavior that runs SetRequestHeader before every outgoing
 * call. SetRequestHeader copies cookies from this instance's container and then lets the
 * authenticator add its credentials. Each file-token method therefore just converts its parameters
 * and makes one authenticated SOAP call. Disposing the broker disposes the SOAP client.
 */
using System;
using System.Net;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.Net;

namespace Aras.IOM.ServerExtensions
{
    /// <summary>
    /// Web-service proxy of the AuthenticationBroker web-service ddefined in "... /AuthenticationClient/AuthenticationBroker.asmx" of Aras Innovator distribution package.
    /// </summary>
    /// <seealso cref="IDisposable" />
    internal class AuthenticationBroker : IDisposable
    {
        /// <summary>
        /// Guards Dispose so the SOAP client is disposed at most once.
        /// </summary>
        private bool _disposed;
        private readonly Aras.IOME.AuthenticationBrokerSoapClient _soapClient;
        private readonly Uri _innovatorUri;
        /// <summary>
        /// Represents instance of an site specific authentication strategy processor.
        /// </summary>
        private readonly IAuthenticator _authenticator;

        /// <summary>
        /// Gets the URL of this WebService instance.
        /// </summary>
        /// <value>
        /// The URL of this WebService instance.
        /// </value>
        internal Uri Url { get; }

        /// <summary>
        /// Gets the cookie container of this WebService instance (contain session id).
        /// </summary>
        /// <value>
        /// The cookie container of this WebService instance (contain session id).
        /// </value>
        internal CookieContainer CookieContainer { get; }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationBroker"/> class.
        /// </summary>
        /// <param name="innovatorUri">The base url of the Innovator server.</param>
        /// <param name="cookieContainer">The cookie container for AuthenticationBroker service.</param>
        /// <param name="authenticator">Authenticator instance.</param>
        internal AuthenticationBroker(Uri innovatorUri, CookieContainer cookieContainer, IAuthenticator authenticator)
        {
            // Relative resolution keeps the last path segment only if the base URI ends with a
            // slash; without the slash, that segment is replaced by the file name.
            this.Url = new Uri(innovatorUri, "AuthenticationBroker.asmx");

            // A null container is replaced by an empty one, so no Cookie header is sent until
            // cookies are added to it.
            this.CookieContainer = cookieContainer ?? new CookieContainer();

            this._authenticator = authenticator;
            this._innovatorUri = innovatorUri;

            // https uses transport security; any other scheme uses none. AllowCookies is off, so
            // cookies reach the server only through SetRequestHeader.
            var binding = new System.ServiceModel.BasicHttpBinding(this.Url.Scheme == Uri.UriSchemeHttps
                ? System.ServiceModel.BasicHttpSecurityMode.Transport
                : System.ServiceModel.BasicHttpSecurityMode.None)
            {
                AllowCookies = false
            };

            // The certificate may be null; both helpers then leave the binding and the client
            // unchanged.
            var cert = ApplicationRequestProvider.Instance.GetClientCertificate(this.Url);
            // The credential type is set on the binding before the client is built from it.
            ConfigureClientCredentialType(binding, this.Url, cert);
            var remoteAddress = new System.ServiceModel.EndpointAddress(this.Url);

            this._soapClient = new Aras.IOME.AuthenticationBrokerSoapClient(binding, remoteAddress);
            SetClientCertificate(this._soapClient, this.Url, cert);

            // The behavior is added before any call, so every request passes through
            // SetRequestHeader.
            this._soapClient.Endpoint.EndpointBehaviors.Add(
                new HttpRequestHeaderBehavior(this.SetRequestHeader));
        }

        #endregion

        protected virtual void SetRequestHeader(System.ServiceModel.Channels.HttpRequestMessageProperty request)
        {
            // Cookies are looked up for the base Innovator URI, not the .asmx Url, so cookies
            // scoped to the base path are included.
            string cookieHeader = this.CookieContainer.GetCookieHeader(this._innovatorUri);
            if (!string.IsNullOrEmpty(cookieHeader))
            {
                // This overwrites any Cookie header already on the request; an empty lookup leaves
                // the headers as they are.
                request.Headers[HttpRequestHeader.Cookie] = cookieHeader;
            }

            // The authenticator runs after cookies are set, on every request.
            this._authenticator.Authenticate(request);
        }

        internal string GetFileDownloadToken(FileDownloadParameters param)
        {
            var result = this._soapClient.GetFileDownloadToken(ConvertFileDownloadParameters(param));

            return result;
        }

        internal string[] GetFilesDownloadTokens(FileDownloadParameters[] parameters)
        {
            var fileDownloadParameters = new Aras.IOME.ArrayOfFileDownloadParameters();
            // A null array throws at the foreach; a null element is converted to a null entry.
            foreach (var downloadParams in parameters)
            {
                fileDownloadParameters.Add(ConvertFileDownloadParameters(downloadParams));
            }

            var result = this._soapClient.GetFilesDownloadTokens(fileDownloadParameters).ToArray();

            return result;
        }

        internal void ValidateFileDownloadToken(string token, FileDownloadParameters param)
        {
            this._soapClient.ValidateFileDownloadToken(token, ConvertFileDownloadParameters(param));
        }

        internal string ValidateFileDownloadTokenAndPromote(string token, FileDownloadParameters param)
        {
            var downloadParams = ConvertFileDownloadParameters(param);
            return this._soapClient.ValidateFileDownloadTokenAndPromote(token, downloadParams);
        }

        internal string ValidateFileDownloadTokenAndPromoteAccessToken(string token, FileDownloadParameters param)
        {
            var downloadParams = ConvertFileDownloadParameters(param);
            return this._soapClient.ValidateFileDownloadTokenAndPromoteAccessToken(token, downloadParams);
        }

        private static Aras.IOME.FileDownloadParameters ConvertFileDownloadParameters(FileDownloadParameters param)
        {
            // A null parameter stays null; otherwise only dbName and fileId are copied into the
            // SOAP type.
            return param == null
                ? null
                : new Aras.IOME.FileDownloadParameters
                {
                    dbName = param.dbName,
                    fileId = param.fileId
                };
        }

        private static void ConfigureClientCredentialType(
            System.ServiceModel.BasicHttpBinding binding,
            Uri uri,
            System.Security.Cryptography.X509Certificates.X509Certificate2 clientCertificate)
        {
            // The certificate credential type is used only for https with a certificate; under
            // plain http the security mode is None anyway.
            if (uri.Scheme == Uri.UriSchemeHttps && clientCertificate != null)
            {
                binding.Security.Transport.ClientCredentialType =
                System.ServiceModel.HttpClientCredentialType.Certificate;
            }
        }

        internal static void SetClientCertificate(
            Aras.IOME.AuthenticationBrokerSoapClient client,
            Uri uri,
            System.Security.Cryptography.X509Certificates.X509Certificate2 clientCertificate)
        {
            if (uri.Scheme == Uri.UriSchemeHttps && clientCertificate != null)
            {
                client.ClientCredentials.ClientCertificate.Certificate = clientCertificate;
            }
        }

        /// <summary>
        /// The disposing flag is false only on a finalizer path, where the managed SOAP client is
        /// skipped; either way the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (this._soapClient != null)
                        ((IDisposable)this._soapClient).Dispose();
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Dispose(true) releases the SOAP client; later calls do nothing because _disposed is
        /// already set.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
