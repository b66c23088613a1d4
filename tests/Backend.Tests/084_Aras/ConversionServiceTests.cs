/*
 * Runs the conversion service end to end against one in-process listener that plays both the SOAP
 * server and the OAuth server. The fixture writes a conversion config naming TestConverter and
 * makes a self-signed certificate the client's secret; each test then builds a service with a
 * one-slot planner and a shared keep-alive manager and calls Convert with task AML. In blocking
 * mode the converter runs inline between login and logoff. In nonblocking mode Convert returns at
 * once and the queued work later posts the result back under the requester's token. The SOAP
 * actions the listener recorded show which calls were made, in order.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Aras.ConversionFramework;
using Aras.ConversionFramework.ConversionServer.Configuration;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Diagnostics;
using Aras.ConversionFramework.TaskProcessing;
using Aras.OAuth.Configuration;
using Aras.OAuth.Model;
using Aras.OAuth.TokenValidation;
using Backend.Tests.ArasIOMServerExtensions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ConversionServer
{
    /// <summary>
    /// Writes a file into the task's folder and reports it as the result of the task's file.
    /// </summary>
    public class TestConverter : IConverter
    {
        /// <summary>
        /// Temp folder of the last conversion, kept so a test can check its name and that it is
        /// gone afterwards; the service creates the converter from the type named in the config, so
        /// the test can only read the folder through this static field.
        /// </summary>
        internal static string Folder;

        public IList<FileConversionResult> Convert(ConversionContext context)
        {
            Folder = context.ConversionTempFolder;
            File.WriteAllText(Path.Combine(Folder, "out.pdf"), "pdf");
            // One result for the task's own file, of kind "pdf".
            return new List<FileConversionResult> { new FileConversionResult(context.ConversionTask.FileID, "pdf") };
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One listener plays the server (OAuth discovery, SOAP endpoint) and the OAuth server; the
    /// conversion config is found through the locator beside the application's folder, which
    /// the 082 tests share, hence the collection.
    /// </summary>
    public sealed class ConversionServerFixture : IDisposable
    {
        /// <summary>
        /// Registers the ConversionServer section and one converter named "Test"; {0} is replaced
        /// by the listener's URL.
        /// </summary>
        private const string Config = "<?xml version=\"1.0\"?><configuration><configSections>"
            + "<section name=\"ConversionServer\" type=\"Aras.ConversionFramework.ConversionServer.Configuration.ConversionServerConfigurationSection, Aras.ConversionFramework\"/>"
            + "</configSections><ConversionServer><InnovatorServer url=\"{0}\"/><Converters><Converter name=\"Test\" type=\"Backend.Tests.ConversionServer.TestConverter, Backend.Tests\"/></Converters></ConversionServer></configuration>";
        /// <summary>
        /// Wraps a Result in a SOAP body; {0} takes the Result.
        /// </summary>
        private const string Envelope = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body>{0}</SOAP-ENV:Body></SOAP-ENV:Envelope>";
        /// <summary>
        /// Counts issued tokens, so each token request returns a new one ("T1", "T2" and so on); it
        /// is incremented atomically because requests can arrive concurrently.
        /// </summary>
        private int _tokens;

        public ConversionServerFixture()
        {
            Server = new OAuthListener((request, body) =>
            {
                // Scheme, host and port of the listener, so discovery points back at this same
                // listener.
                string root = request.Url.GetLeftPart(UriPartial.Authority);
                switch (request.Url.AbsolutePath)
                {
                    case "/Server/OAuthServerDiscovery.aspx":
                        // Discovery points at /oauth on this listener.
                        return (200, "{\"locations\":[{\"uri\":\"" + root + "/oauth\"}]}");
                    case "/oauth/.well-known/openid-configuration":
                        // The issuer here matches the one in the client configuration built below.
                        return (200, "{\"issuer\":\"OAuthServer\",\"token_endpoint\":\"" + root + "/oauth/token\",\"jwks_uri\":\"" + root + "/oauth/jwks\"}");
                    case "/oauth/jwks":
                        return (200, "{\"keys\":[]}");
                    case "/oauth/token":
                        // Tokens last 300 seconds.
                        return (200, "{\"access_token\":\"T" + Interlocked.Increment(ref _tokens) + "\",\"token_type\":\"Bearer\",\"expires_in\":300}");
                    case "/Server/InnovatorServer.aspx":
                        // Login gets a user id; every other SOAP action gets task T1.
                        return (200, string.Format(Envelope, request.Headers["SOAPACTION"] == "ValidateUser" ? "<Result><id>U1</id></Result>" : "<Result><Item type=\"ConversionTask\" id=\"T1\"/></Result>"));
                }
                // Other paths, the keep-alive ping included, get an empty success.
                return (200, string.Empty);
            });
            ConversionServerConfig.Write(string.Format(Config, Server.Url), section => section.InnovatorServer.Url.AbsoluteUri == Server.Url);
            using var rsa = RSA.Create(2048);
            // Valid from a day back to a day ahead, so it is current whenever the tests run.
            var certificate = new CertificateRequest("CN=ConversionServer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            // Client "ConversionServer" for issuer "OAuthServer", authenticating with the
            // certificate.
            Client = new ClientConfiguration("OAuthServer", "ConversionServer", new CertificateSecret(new Lazy<X509Certificate2>(() => certificate)), null);
        }

        internal OAuthListener Server { get; }

        internal ClientConfiguration Client { get; }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// Test classes in one xUnit collection run one after another, so those sharing the written
    /// config file do not overlap.
    /// </summary>
    [CollectionDefinition("ConversionServer.xml")]
    public class ConversionServerCollection
    {
    }

    [Collection("ConversionServer.xml")]
    public class ConversionServiceTests : IClassFixture<ConversionServerFixture>
    {
        private readonly OAuthListener _server;
        private readonly DefaultHttpContext _httpContext = new DefaultHttpContext();
        /// <summary>
        /// Shared by the tests; the nonblocking test checks the ping it registers.
        /// </summary>
        private readonly KeepAliveManager _keepAlive = new KeepAliveManager(new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>(), NullLogger<KeepAliveManager>.Instance);

        public ConversionServiceTests(ConversionServerFixture fixture)
        {
            _server = fixture.Server;
            // The fixture and its request log live for the whole class, so each test starts with
            // an empty log.
            _server.Requests.Clear();
            _httpContext.SetAppState(fixture.Client);
        }

        /// <summary>
        /// Options with one executing task by default, shared by the temp folder service and the
        /// planner; the configuration is empty.
        /// </summary>
        private ConversionService Service(int maxExecuting = 1)
        {
            var options = Options.Create(new ConversionServiceOptions { MaxConversionTaskExecuting = maxExecuting });
            return new ConversionService(new HttpContextAccessor { HttpContext = _httpContext }, NullLogger<ConversionService>.Instance,
                new ConfigurationBuilder().Build(), new TempFolderService(options), new ConversionPlanner(options, NullLogger<ConversionPlanner>.Instance),
                _keepAlive, NullLoggerFactory.Instance, new MetricContainer());
        }

        /// <summary>
        /// conversion_context carries the credentials and the blocking switch; the converter name
        /// picks the config entry, and "Missing" names none.
        /// </summary>
        private static string Task(string converter, bool nonblocking) =>
            "<Item type=\"ConversionTask\" id=\"T1\"><file_id>F1</file_id>"
            + "<conversion_context>{\"Credentials\":{\"UserName\":\"admin\",\"Database\":\"Main\"},\"EnableNonblockingMode\":" + (nonblocking ? "true" : "false") + "}</conversion_context>"
            + "<rule_id><Item type=\"ConversionRule\" id=\"R1\"><converter_type><Item type=\"ConverterType\" id=\"C1\"><name>" + converter + "</name></Item></converter_type></Item></rule_id></Item>";

        /// <summary>
        /// SOAPACTION headers of calls to the SOAP endpoint, in arrival order.
        /// </summary>
        private string[] SoapActions() => _server.Requests.Where(r => r.Path == "/Server/InnovatorServer.aspx").Select(r => r.Headers["SOAPACTION"]).ToArray();

        [Fact]
        public void Convert_Blocking_RunsConverterInItsOwnFolderAndReturnsResults()
        {
            var results = Service().Convert(Task("Test", false));

            Assert.Equal("F1", Assert.Single(results).FileID);
            // The folder lies under the system temp path and starts with the task id "T1_".
            Assert.StartsWith(Path.Combine(Path.GetTempPath(), "T1_"), TestConverter.Folder);
            // The folder is removed once the conversion ends.
            Assert.False(Directory.Exists(TestConverter.Folder));
            Assert.Equal(new[] { "ValidateUser", "Logoff" }, SoapActions());
            // Calls carry a bearer token issued by the listener's token endpoint, whose tokens
            // start with "T".
            Assert.StartsWith("Bearer T", _server.Requests.First(r => r.Path == "/Server/InnovatorServer.aspx").Headers["Authorization"]);
        }

        [Fact]
        public void Convert_Nonblocking_QueuesTaskAndHandsResultBackWithRequestersToken()
        {
            // The request URL is made to point at the listener's /ConversionService, so the
            // keep-alive ping lands on the listener.
            _httpContext.Request.Scheme = "http";
            _httpContext.Request.Host = new HostString(new Uri(_server.Url).Authority);
            _httpContext.Request.Path = "/ConversionService";
            // The requester's validated token "UserToken", stored under the key the service reads.
            _httpContext.Items["aras:oauth:TokenValidationInfo"] = new TokenValidationInfo("editor", "Main", "UserToken", null, ProtocolType.Standard, null);

            var results = Service().Convert(Task("Test", true));

            // In nonblocking mode Convert returns no results; they go back to the server later.
            Assert.Empty(results);
            // Waits up to 100 × 50 ms, five seconds, for the five calls.
            for (int i = 0; i < 100 && SoapActions().Length < 5; i++)
            {
                Thread.Sleep(50);
            }
            // The first login and logoff belong to Convert itself; the queued work then logs in
            // again, sends the result and logs off.
            Assert.Equal(new[] { "ValidateUser", "Logoff", "ValidateUser", "ApplyAML", "Logoff" }, SoapActions());
            var handle = _server.Requests.Single(r => r.Headers["SOAPACTION"] == "ApplyAML");
            // The result is posted with the requester's token, not a token from the token
            // endpoint.
            Assert.Equal("Bearer UserToken", handle.Headers["Authorization"]);
            Assert.Contains("action=\"HandleConversionResult\"", handle.Body);
            Assert.Contains("<conversion_result>{\"Result\":[{\"FileID\":\"F1\",\"Kind\":\"pdf\"}],\"ErrorMessage\":null}</conversion_result>", handle.Body);

            // One keep-alive pass pings each registered URL; the nonblocking call registered its
            // request URL.
            _keepAlive.KeepAlive(CancellationToken.None).Wait();
            Assert.Single(_server.Requests, r => r.Path == "/ConversionService");
        }

        [Fact]
        public void Convert_ConverterMissingFromConfig_ThrowsAndLogsOut()
        {
            var error = Assert.Throws<InvalidOperationException>(() => Service().Convert(Task("Missing", false)));

            Assert.Equal("Missing converter is not specified in config file", error.Message);
            // A missing converter still ends with a logoff.
            Assert.Equal(new[] { "ValidateUser", "Logoff" }, SoapActions());
        }
    }
}
