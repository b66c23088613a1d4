using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace Aras.Net
{
    /// <summary>
    /// Builds the handlers and requests a process sends to other servers, with the settings of the
    /// config it uses: the client certificate of the appSettings "ClientCertificateFile" (a PFX
    /// file, relative to the config file) and "ClientCertificatePassword", shown on HTTPS.
    /// </summary>
    public class ApplicationRequestProvider
    {
        public const string ClientCertificateFileKey = "ClientCertificateFile";
        public const string ClientCertificatePasswordKey = "ClientCertificatePassword";

        private Lazy<X509Certificate2> _clientCertificate = new Lazy<X509Certificate2>(() => null);

        /// <summary>
        /// The process-wide provider; it uses no config until UseConfig is called.
        /// </summary>
        public static ApplicationRequestProvider Instance { get; } = new ApplicationRequestProvider(null);

        public ApplicationRequestProvider(ConfigurationManagerWrapper config)
        {
            UseConfig(config);
        }

        public void UseConfig(ConfigurationManagerWrapper config)
        {
            string file = config?.GetAppSetting(ClientCertificateFileKey);
            _clientCertificate = new Lazy<X509Certificate2>(() => string.IsNullOrEmpty(file)
                ? null
                : X509CertificateLoader.LoadPkcs12FromFile(
                    Path.Combine(Path.GetDirectoryName(config.ConfigPath), file),
                    config.GetAppSetting(ClientCertificatePasswordKey)));
        }

        /// <summary>
        /// The configured client certificate for an HTTPS address; null otherwise.
        /// </summary>
        public X509Certificate2 GetClientCertificate(Uri requestUrl)
        {
            return requestUrl != null && requestUrl.Scheme == Uri.UriSchemeHttps ? _clientCertificate.Value : null;
        }

        public HttpClientHandler GetWebRequestHandler(Uri requestUrl, ICookieContainerProvider cookieContainerProvider)
        {
            var handler = new HttpClientHandler
            {
                CookieContainer = cookieContainerProvider?.GetCookieContainer() ?? new CookieContainer(),
            };
            var certificate = GetClientCertificate(requestUrl);
            if (certificate != null)
            {
                handler.ClientCertificateOptions = ClientCertificateOption.Manual;
                handler.ClientCertificates.Add(certificate);
            }
            return handler;
        }

        /// <summary>
        /// The factory's handler, showing the configured client certificate to HTTPS servers.
        /// </summary>
        public HttpMessageHandler GetHttpMessageHandler(Func<SocketsHttpHandler> createHandler)
        {
            var handler = createHandler();
            var certificate = _clientCertificate.Value;
            if (certificate != null)
            {
                handler.SslOptions.ClientCertificates = new X509CertificateCollection { certificate };
            }
            return handler;
        }

        public WebRequest GetWebRequest(Uri requestUrl, ICookieContainerProvider cookieContainerProvider)
        {
#pragma warning disable SYSLIB0014 // callers read the reply through WebRequest
            return GetWebRequest(WebRequest.Create(requestUrl), cookieContainerProvider);
#pragma warning restore SYSLIB0014
        }

        /// <summary>
        /// Gives an HTTP request the provider's cookie container and client certificate.
        /// </summary>
        public WebRequest GetWebRequest(WebRequest request, ICookieContainerProvider cookieContainerProvider)
        {
            if (request is HttpWebRequest httpRequest)
            {
                httpRequest.CookieContainer = cookieContainerProvider?.GetCookieContainer() ?? new CookieContainer();
                var certificate = GetClientCertificate(httpRequest.RequestUri);
                if (certificate != null)
                {
                    httpRequest.ClientCertificates.Add(certificate);
                }
            }
            return request;
        }
    }
}
