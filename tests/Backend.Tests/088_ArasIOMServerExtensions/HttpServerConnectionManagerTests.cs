/*
 * Tests that a connection manager finds the OAuth server through the product server, gets an
 * impersonation token with a client assertion signed by a certificate, and logs in over SOAP with
 * that token as a bearer. Each test builds one OAuthListener through Server. Its routing answers
 * the discovery, configuration and key-set requests with fixed JSON, and it hands token and SOAP
 * requests to reply functions that each test supplies, numbered by call count. CreateConnection
 * points the manager at the listener, so the whole discovery, token and login sequence runs inside
 * that one call. The tests then inspect the requests the listener recorded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Aras.IOM;
using Aras.IOM.ServerExtensions;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.OAuth.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Backend.Tests.ArasIOMServerExtensions
{
    /// <summary>
    /// One listener plays the product server (OAuth server discovery, SOAP endpoint) and the OAuth
    /// server (discovery document, key set, token endpoint).
    /// </summary>
    public class HttpServerConnectionManagerTests
    {
        /// <summary>
        /// ServerPath is both the SOAP route the listener answers and the path the tests use to
        /// filter recorded requests.
        /// </summary>
        private const string ServerPath = "/Server/InnovatorServer.aspx";
        private const string TokenPath = "/oauth/connect/token";
        /// <summary>
        /// {0} receives the body from soapReply, so every SOAP reply reaches the client wrapped in
        /// this envelope.
        /// </summary>
        private const string Envelope = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body>{0}</SOAP-ENV:Body></SOAP-ENV:Envelope>";
        /// <summary>
        /// Created once for the class and used twice: the manager signs client assertions with it,
        /// and the first test validates the signature with the same certificate.
        /// </summary>
        private static readonly X509Certificate2 Certificate = CreateCertificate();

        private static X509Certificate2 CreateCertificate()
        {
            // The validity window runs from one day back to one day ahead, so small clock
            // differences on the test machine do not make the certificate invalid.
            using var rsa = RSA.Create(2048);
            // The subject uses the same name as the client id IOMApp passed to
            // ClientConfiguration.
            var request = new CertificateRequest("CN=IOMApp", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        }

        /// <summary>
        /// tokenReply and soapReply answer the n-th token and SOAP request (from 1).
        /// </summary>
        private static OAuthListener Server(Func<int, (int, string)> tokenReply, Func<int, (int, string)> soapReply)
        {
            // Each Server call gets its own pair of counters, so numbering starts at 1 in every
            // test. Interlocked is used because the handler runs on the listener's background
            // task.
            int tokens = 0, soaps = 0;
            return new OAuthListener((request, body) =>
            {
                // The scheme, host and port of the incoming request, so discovery documents point
                // back to this same listener whatever port it was given.
                string root = request.Url.GetLeftPart(UriPartial.Authority);
                switch (request.Url.AbsolutePath)
                {
                    case "/Server/OAuthServerDiscovery.aspx":
                        // A single location, root + "/oauth". The configuration route below sits
                        // under that path.
                        return (200, "{\"locations\":[{\"uri\":\"" + root + "/oauth\"}]}");
                    case "/oauth/.well-known/openid-configuration":
                        // The issuer OAuthServer equals the server name in the client
                        // configuration and the audience the first test checks on the assertion.
                        // token_endpoint routes the token request back to TokenPath on this
                        // listener.
                        return (200, "{\"issuer\":\"OAuthServer\",\"token_endpoint\":\"" + root + TokenPath + "\",\"jwks_uri\":\"" + root + "/oauth/jwks\"}");
                    case "/oauth/jwks":
                        // The key set is empty. The tokens handed out are plain strings such as
                        // T1.
                        return (200, "{\"keys\":[]}");
                    case TokenPath:
                        // The counter is incremented before the call, so the first token request
                        // sees n = 1.
                        return tokenReply(Interlocked.Increment(ref tokens));
                    case ServerPath:
                        var (status, reply) = soapReply(Interlocked.Increment(ref soaps));
                        // soapReply supplies only the body, and its status passes through
                        // unchanged, which lets tests answer with 401 or 500.
                        return (status, string.Format(Envelope, reply));
                }
                return (404, string.Empty);
            });
        }

        private static HttpServerConnection CreateConnection(OAuthListener server)
        {
            var client = new ClientConfiguration("OAuthServer", "IOMApp", new CertificateSecret(new Lazy<X509Certificate2>(() => Certificate), 300), null);
            var manager = new HttpServerConnectionManager(
                Options.Create(new ServerConnectionConfiguration { InnovatorServerUrl = server.Url }),
                new CacheableDiscoveryDocumentProvider(server.Url),
                new TokenProviderFactory(client),
                new HttpServerConnectionCreator(),
                NullLogger<HttpServerConnectionManager>.Instance);
            // Discovery, token request and login all run before this returns, and any failure
            // reaches the test as an exception from this call.
            return manager.CreateConnection("Main", "admin");
        }

        /// <summary>
        /// The n-th reply carries access token "T" + n (T1, then T2), so tests can tell which token
        /// each login used.
        /// </summary>
        private static (int, string) Token(int n) => (200, "{\"access_token\":\"T" + n + "\",\"token_type\":\"Bearer\",\"expires_in\":300}");

        /// <summary>
        /// Ignores n and always returns a result with id U1, which getUserID then reports.
        /// </summary>
        private static (int, string) LoggedIn(int n) => (200, "<Result><id>U1</id></Result>");

        [Fact]
        public void CreateConnection_GetsImpersonateTokenAtDiscoveredEndpoint_AndLogsInWithBearer()
        {
            using var server = Server(Token, LoggedIn);

            var connection = CreateConnection(server);

            Assert.Equal("U1", connection.getUserID());
            // Splits the form body on & and =, and URL-decodes each value. Single also asserts
            // that exactly one token request was made.
            var form = server.Requests.Single(r => r.Path == TokenPath).Body.Split('&')
                .Select(pair => pair.Split('=')).ToDictionary(pair => pair[0], pair => WebUtility.UrlDecode(pair[1]));
            Assert.Equal("impersonate", form["grant_type"]);
            Assert.Equal("admin", form["username"]);
            Assert.Equal("Main", form["database"]);
            Assert.Equal("IOMApp", form["client_id"]);
            Assert.Equal("urn:ietf:params:oauth:client-assertion-type:jwt-bearer", form["client_assertion_type"]);
            // ValidateToken throws unless the assertion is signed by Certificate with issuer
            // IOMApp and audience OAuthServer, so reaching the next line means those checks
            // passed.
            new JwtSecurityTokenHandler().ValidateToken(form["client_assertion"], new TokenValidationParameters
            {
                ValidIssuer = "IOMApp",
                ValidAudience = "OAuthServer",
                IssuerSigningKey = new X509SecurityKey(Certificate),
            }, out _);
            var login = server.Requests.Single(r => r.Path == ServerPath);
            Assert.Equal("Bearer T1", login.Headers["Authorization"]);
            Assert.Equal("ValidateUser", login.Headers["SOAPACTION"]);
            Assert.Equal("Main", login.Headers["DATABASE"]);
        }

        [Fact]
        public void CreateConnection_ReplyUnauthenticated_GetsFreshTokenAndSendsAgain()
        {
            // The first SOAP request gets 401 and later ones log in. With Token numbering, the
            // retry should carry T2.
            using var server = Server(Token, n => n == 1 ? (401, string.Empty) : LoggedIn(n));

            var connection = CreateConnection(server);

            Assert.Equal("U1", connection.getUserID());
            // Recorded in arrival order: the refused request with T1, then the retry with a
            // freshly fetched T2.
            Assert.Equal(new[] { "Bearer T1", "Bearer T2" }, server.Requests.Where(r => r.Path == ServerPath).Select(r => r.Headers["Authorization"]));
        }

        [Fact]
        public void CreateConnection_TokenEndpointRefuses_ThrowsItsErrorAndSendsNoAction()
        {
            // Every token request is refused with 400 and an OAuth error body.
            using var server = Server(n => (400, "{\"error\":\"invalid_request\",\"error_description\":\"Unknown user.\"}"), LoggedIn);

            var error = Assert.Throws<InvalidOperationException>(() => CreateConnection(server));

            // The status, error and error_description appear joined as "(400) invalid_request
            // Unknown user.".
            Assert.Contains("(400) invalid_request Unknown user.", error.Message);
            // Zero SOAP hits shows that login was never attempted after the token failure.
            Assert.Equal(0, server.Hits(ServerPath));
        }

        [Fact]
        public void CreateConnection_LoginFault_ThrowsFaultString()
        {
            // Status 500 with a SOAP fault. The exception message must equal the faultstring
            // exactly.
            using var server = Server(Token, n => (500, "<SOAP-ENV:Fault><faultcode>SOAP-ENV:Server.Authentication</faultcode><faultstring>Authentication failed for admin</faultstring></SOAP-ENV:Fault>"));

            var error = Assert.Throws<InvalidOperationException>(() => CreateConnection(server));

            Assert.Equal("Authentication failed for admin", error.Message);
        }
    }
}
