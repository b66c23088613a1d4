using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Backend.Tests.Support;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Backend.Tests.OAuthServer;

/// <summary>
/// Runs the OAuth server as Program builds it, on a test server, with a certificate made here
/// and a listener on 127.0.0.1 that answers for the server's DBList.aspx and
/// Authenticate.aspx (user "admin", password "secret").
/// </summary>
public sealed class OAuthServerTests : IDisposable
{
    /// <summary>
    /// The server accepts a client assertion signed with this certificate's private key and a login
    /// password encrypted with its public key.
    /// </summary>
    private readonly X509Certificate2 _certificate;
    private readonly HttpListener _listener = new();
    private readonly string _serverUrl;
    /// <summary>
    /// ServeAsync adds entries on a thread-pool task while test code reads them, so the queue must
    /// be concurrent.
    /// </summary>
    private readonly ConcurrentQueue<NameValueHeaders> _authenticateRequests = new();
    /// <summary>
    /// This stays null until Start runs, which is why Dispose uses a null-conditional call.
    /// </summary>
    private OAuthServerHost _host;

    public OAuthServerTests()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=OAuthServer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        _certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));

        // Binding port 0 makes the operating system choose a free port. The probe is released at
        // the end of the using block, before the HttpListener takes that port.
        using (var probe = new TcpListener(IPAddress.Loopback, 0))
        {
            probe.Start();
            _serverUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        }
        _listener.Prefixes.Add(_serverUrl);
        _listener.Start();
        // The loop is not awaited and runs until Dispose closes the listener.
        _ = Task.Run(ServeAsync);
    }

    public void Dispose()
    {
        _host?.Dispose();
        _listener.Close();
    }

    private sealed class NameValueHeaders : Dictionary<string, string>
    {
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            // After Close, GetContextAsync throws, and returning here ends the loop.
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            string reply;
            // The path is matched by ordinal suffix only; every other path is handled as
            // authentication.
            if (context.Request.Url.AbsolutePath.EndsWith("/DBList.aspx", StringComparison.Ordinal))
            {
                reply = "<DBList><DB id=\"TestDB\"/></DBList>";
            }
            else
            {
                var headers = new NameValueHeaders();
                foreach (string key in context.Request.Headers)
                {
                    headers[key] = context.Request.Headers[key];
                }
                _authenticateRequests.Enqueue(headers);
                var user = WebUtility.UrlDecode(headers.GetValueOrDefault("AUTHUSER"));
                // Only admin with secret gets an empty Result. Any other pair gets a SOAP fault
                // whose faultstring names the decoded user, and PasswordGrantIsCheckedByTheServer
                // expects that text passed through as error_description.
                var body = user == "admin" && headers.GetValueOrDefault("AUTHPASSWORD") == "secret"
                    ? "<Result/>"
                    : $"<SOAP-ENV:Fault><faultcode>SOAP-ENV:Server.Authentication</faultcode><faultstring>Authentication failed for '{user}'</faultstring></SOAP-ENV:Fault>";
                reply = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body>" + body + "</SOAP-ENV:Body></SOAP-ENV:Envelope>";
            }
            var bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            // Closing the response sends it; without this the OAuth server's call would not
            // complete.
            context.Response.Close();
        }
    }

    private TestServer Start(string plugins = null)
    {
        // The plugins JSON text, when given, is handed to the host as its plugins file.
        _host = new OAuthServerHost(_serverUrl + "InnovatorServer.aspx", _certificate, plugins);
        return _host.TestServer;
    }

    private static async Task<JsonElement> Json(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    private static FormUrlEncodedContent Form(params (string Key, string Value)[] values) =>
        new(values.Select(value => new KeyValuePair<string, string>(value.Key, value.Value)));

    /// <summary>
    /// Posts a form as a client on 127.0.0.1 (the test server leaves the remote address empty).
    /// </summary>
    private static async Task<(int Status, string Body)> PostFromLoopback(TestServer server, string path, FormUrlEncodedContent form, string cookie = null)
    {
        // The body is read up front because SendAsync builds the request inside a callback.
        var body = await form.ReadAsByteArrayAsync();
        var context = await server.SendAsync(context =>
        {
            context.Request.Method = "POST";
            context.Request.Path = path;
            context.Request.Headers.Cookie = cookie;
            context.Request.ContentType = "application/x-www-form-urlencoded";
            context.Request.Body = new MemoryStream(body);
            // Without this, the remote address stays empty, as the summary notes.
            context.Connection.RemoteIpAddress = IPAddress.Loopback;
        });
        return (context.Response.StatusCode, await new StreamReader(context.Response.Body).ReadToEndAsync());
    }

    [Fact]
    public async Task DiscoveryDocumentNamesIssuerEndpointsAndProtocolInfo()
    {
        var response = await Start().CreateClient().GetAsync("/.well-known/openid-configuration");

        var document = await Json(response);
        Assert.Equal("OAuthServer", document.GetProperty("issuer").GetString());
        Assert.Equal("http://localhost/connect/token", document.GetProperty("token_endpoint").GetString());
        Assert.Contains("impersonate", document.GetProperty("grant_types_supported").EnumerateArray().Select(e => e.GetString()));
        Assert.Equal("1.0", document.GetProperty("protocol_version").GetString());
        var protocolInfo = document.GetProperty("protocol_info");
        Assert.Equal("Standard", protocolInfo.GetProperty("protocol_type").GetString());
        Assert.Equal("Authorization", protocolInfo.GetProperty("authorization_header").GetString());
    }

    [Fact]
    public async Task CustomProtocolPluginEnabledInPluginsFileIsLoadedAndPublished()
    {
        // Enabling the plugin changes protocol_info from the Standard values to the Custom ones.
        var server = Start(@"{ ""Plugins"": [ { ""Name"": ""Aras.OAuth.Server.Plugins.CustomProtocol"", ""Enabled"": true } ] }");

        var protocolInfo = (await Json(await server.CreateClient().GetAsync("/.well-known/openid-configuration"))).GetProperty("protocol_info");

        Assert.Equal("Custom", protocolInfo.GetProperty("protocol_type").GetString());
        Assert.Equal(498, protocolInfo.GetProperty("unauthorized_status_code").GetInt32());
    }

    [Fact]
    public async Task TokenRequestWithWrongClientSecretIsRefused()
    {
        var response = await Start().CreateClient().PostAsync("/connect/token", Form(
            ("grant_type", "impersonate"), ("client_id", "InnovatorServer"), ("client_secret", "wrong"),
            ("username", "admin"), ("database", "TestDB"), ("scope", "Innovator")));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("invalid_client", (await Json(response)).GetProperty("error").GetString());
    }

    [Fact]
    public async Task ClientAssertionSignedWithTheClientCertificateGetsAnImpersonationToken()
    {
        var now = DateTime.UtcNow;
        // The assertion has issuer InnovatorServer, audience OAuthServer (the issuer in
        // discovery), sub and jti claims, and a five-minute lifetime. It is signed with the test
        // certificate.
        var assertion = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
            "InnovatorServer", "OAuthServer", new[] { new Claim("sub", "InnovatorServer"), new Claim("jti", Guid.NewGuid().ToString()) },
            now, now.AddMinutes(5), new X509SigningCredentials(_certificate)));

        var response = await Start().CreateClient().PostAsync("/connect/token", Form(
            ("grant_type", "impersonate"), ("client_id", "InnovatorServer"),
            ("client_assertion_type", "urn:ietf:params:oauth:client-assertion-type:jwt-bearer"), ("client_assertion", assertion),
            ("username", "admin"), ("database", "TestDB"), ("scope", "Innovator")));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The JwtSecurityToken constructor only parses the token and does not validate the
        // signature; here it reads claims and audiences.
        var token = new JwtSecurityToken((await Json(response)).GetProperty("access_token").GetString());
        Assert.Equal("admin", token.Claims.First(claim => claim.Type == "username").Value);
        Assert.Equal("TestDB", token.Claims.First(claim => claim.Type == "database").Value);
        Assert.Contains("Innovator", token.Audiences);
    }

    [Fact]
    public async Task PasswordGrantIsCheckedByTheServer()
    {
        var server = Start();
        (string, string)[] Request(string password) => new[] {
            ("grant_type", "password"), ("client_id", "IOMApp"), ("username", "admin"), ("password", password),
            ("database", "TestDB"), ("scope", "Innovator") };

        // The two posts run one after the other, so the First entry in the queue belongs to the
        // accepted request.
        var accepted = await PostFromLoopback(server, "/connect/token", Form(Request("secret")));
        var refused = await PostFromLoopback(server, "/connect/token", Form(Request("other")));

        Assert.Equal(200, accepted.Status);
        var token = new JwtSecurityToken(JsonDocument.Parse(accepted.Body).RootElement.GetProperty("access_token").GetString());
        Assert.Equal("admin", token.Subject);
        var serverCall = _authenticateRequests.First();
        Assert.Equal("TestDB", serverCall["DATABASE"]);
        // The OAuth server's call to Authenticate.aspx carries the database and a Bearer
        // authorization header.
        Assert.StartsWith("Bearer ", serverCall["Authorization"]);
        var refusal = JsonDocument.Parse(refused.Body).RootElement;
        Assert.Equal("invalid_grant", refusal.GetProperty("error").GetString());
        Assert.Equal("Authentication failed for 'admin'", refusal.GetProperty("error_description").GetString());
    }

    [Fact]
    public async Task LoginPageRendersAndShowsTheErrorForAnEmptyUserName()
    {
        var server = Start();
        var client = server.CreateClient();
        // Authorize has no session, so it redirects to the login page.
        var authorize = await client.GetAsync("/connect/authorize?client_id=InnovatorClient&response_type=code&scope=openid%20Innovator&redirect_uri=http%3A%2F%2F127.0.0.1%2Fclient%2F");
        Assert.Equal(HttpStatusCode.Redirect, authorize.StatusCode);

        var page = await client.GetAsync(authorize.Headers.Location);
        var html = await page.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        // The database list on the page comes from DBList.aspx, and its only entry is preselected.
        Assert.Contains("<option value=\"TestDB\" selected=\"selected\">TestDB</option>", html);

        // ReturnUrl is HTML-decoded because it was read from an attribute. The antiforgery field
        // and the name=value part of each Set-Cookie are sent back so the post passes the
        // antiforgery check.
        var returnUrl = WebUtility.HtmlDecode(Regex.Match(html, "name=\"ReturnUrl\" value=\"([^\"]*)\"").Groups[1].Value);
        var antiforgery = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        var cookie = string.Join("; ", page.Headers.GetValues("Set-Cookie").Select(value => value.Split(';')[0]));
        // The login form takes the password encrypted with PKCS#1 under the certificate's public
        // key, encoded as Base64.
        var password = Convert.ToBase64String(_certificate.GetRSAPublicKey().Encrypt(Encoding.UTF8.GetBytes("secret"), RSAEncryptionPadding.Pkcs1));
        var posted = await PostFromLoopback(server, "/Account/Login", Form(("ReturnUrl", returnUrl), ("Database", "TestDB"),
            ("AuthenticationType", "local"), ("Username", ""), ("EncryptedPassword", password), ("__RequestVerificationToken", antiforgery)), cookie);

        // A failed login re-renders the page with status 200 instead of redirecting. The
        // apostrophes in the message are HTML-encoded.
        Assert.Equal(200, posted.Status);
        Assert.Contains("<p class=\"error\">Authentication failed for &#x27;&#x27;</p>", posted.Body);
        Assert.Equal("", WebUtility.UrlDecode(_authenticateRequests.Single()["AUTHUSER"]));
    }
}
