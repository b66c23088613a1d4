/*
 * Runs the PDF watermark converter against a full in-process server, signed in the way a
 * conversion server's connection is. ConverterServer starts the server on a free loopback address
 * with an OAuth host on a second one, and lets a test add settings and container registrations.
 * Connect discovers the token endpoint from the server, gets a token by password grant and logs in
 * with it. The test converts with that connection. Since only the framework licence is passed, it
 * expects the run to stop at the watermark feature licence with no files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.ConversionFramework.Converter;
using Aras.IOM;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.PDF.Watermarking;
using Backend.Tests.Support;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.Watermarking
{
    /// <summary>
    /// The server on 127.0.0.1 with the OAuth server it names, and the object model's connection a
    /// conversion server's converter gets: the shipped administrator, signed in by a password grant.
    /// </summary>
    public sealed class ConverterServer : IDisposable
    {
        /// <summary>
        /// Both loopback addresses are taken up front, because the server's settings must name the
        /// OAuth address before either host starts.
        /// </summary>
        private readonly string _serverUrl = InnovatorServerHost.FreeLoopbackUrl();
        private readonly string _oauthUrl = InnovatorServerHost.FreeLoopbackUrl();
        private readonly OAuthServerHost _oauth;

        /// <summary>Given registrations come after the server's (a test's own passing licences).</summary>
        public ConverterServer(IDictionary<string, string> settings = null, Action<Autofac.ContainerBuilder> registrations = null)
        {
            var hostSettings = InnovatorServerHost.LoopbackSettings(_serverUrl, _oauthUrl);
            // Given settings overwrite the loopback defaults key by key; null means none.
            foreach (var setting in settings ?? new Dictionary<string, string>())
            {
                hostSettings[setting.Key] = setting.Value;
            }
            Server = new InnovatorServerHost(builder =>
            {
                // The framework licence is registered first so that a test's registrations follow
                // it, and in Autofac a later registration for the same service wins.
                InnovatorServerHost.PassFrameworkLicence(builder);
                registrations?.Invoke(builder);
            }, hostSettings, _serverUrl);
            // The OAuth host is built after the server because it needs the server's signing
            // certificate, and it listens on the address reserved earlier.
            _oauth = new OAuthServerHost(_serverUrl + "InnovatorServer.aspx", Server.SigningCertificate, url: _oauthUrl);
        }

        public InnovatorServerHost Server { get; }

        public HttpServerConnection Connect()
        {
            // The token endpoint and protocol type are taken from the server's own discovery
            // document, so they match what the running server announces.
            var document = new CacheableDiscoveryDocumentProvider(_serverUrl + "InnovatorServer.aspx").GetDiscoveryDocument();
            var tokens = new PasswordTokenProvider(new PasswordTokenProviderOptions
            {
                TokenEndpoint = document.TokenEndpoint, ClientId = "IOMApp", UserName = "admin", Password = "admin", Database = "Backend",
            });
            var connection = new HttpServerConnection(_serverUrl + "InnovatorServer.aspx", "Backend", new BearerTokenAuthenticator(tokens, document.ProtocolType), null, null);
            // Login is called before the connection is returned, so the converter receives a
            // connection that is already signed in.
            connection.Login();
            return connection;
        }

        /// <summary>The task a converter is handed: its user data.</summary>
        public sealed class Task : IConversionTask
        {
            public string FileID { get; set; }
            public string UserData { get; set; }
        }

        public void Dispose()
        {
            // The OAuth host is disposed before the server it was built against.
            _oauth.Dispose();
            Server.Dispose();
        }
    }

    /// <summary>
    /// Sharing the InnovatorServerHost collection keeps xUnit from running this in parallel with
    /// other tests that start a server.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class WatermarkAtTheServerTests
    {
        [Fact]
        public void AWatermarkConversion_AtTheServer_StopsAtTheWatermarkFeatureLicence_AndAnswersNoFiles()
        {
            using var server = new ConverterServer();
            using var converter = new PdfWatermarkConverter();
            var task = new ConverterServer.Task { UserData = "{\"source_content_id\":\"F1\",\"wm_container_id\":\"C1\"}" };

            var results = converter.Convert(new ConversionContext(server.Connect(), task, NullLogger.Instance, System.IO.Path.GetTempPath()));

            Assert.Empty(results);
        }
    }
}
