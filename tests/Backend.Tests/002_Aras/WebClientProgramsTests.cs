/*
 * Starts the Innovator server, the OAuth server and the web client host together on loopback URLs,
 * wired to each other, and drives them end to end. WebClientPrograms shares one signing
 * certificate among all three, so tokens one issues are accepted by the others. One test signs in
 * through the OAuth server's authorize and login pages with PKCE and redeems the code. The other
 * adds a TypeScript method on the server and fetches its bundle from the web client host.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using Backend.Tests.Support;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Backend.Tests.ArasClient;

/// <summary>
/// Parallel runs are turned off because the ClientHost inside changes the process-wide current
/// directory.
/// </summary>
[CollectionDefinition(nameof(WebClientPrograms), DisableParallelization = true)]
public class WebClientProgramsCollection : ICollectionFixture<WebClientPrograms> { }

/// <summary>
/// The web client host (002) with the server (027) and the OAuth server (013), each as its own
/// Program composes it: the server (with a passing framework licence and concurrent user licences)
/// and the OAuth server listen on 127.0.0.1, the OAuth server holds the shipped registrations of the
/// web client and its host (InnovatorClient, InnovatorClientServer), and the web client host reaches
/// the server.
/// </summary>
public sealed class WebClientPrograms : IDisposable
{
    public WebClientPrograms()
    {
        // Both URLs are chosen before any host starts, because the server's settings name the
        // OAuth URL and the OAuth server needs the server's URL.
        string serverUrl = InnovatorServerHost.FreeLoopbackUrl();
        OAuthUrl = InnovatorServerHost.FreeLoopbackUrl();
        // The server starts first because the OAuth server and the web client are both handed its
        // SigningCertificate.
        Server = new InnovatorServerHost(builder =>
        {
            InnovatorServerHost.PassFrameworkLicence(builder);
            PassingLicences.Register(builder, "Aras.ConcurrentUser");
        }, new Dictionary<string, string> { ["OAuthServers:OAuthServer"] = OAuthUrl, ["OAuthClient:ServerLocation:Url"] = OAuthUrl }, serverUrl);
        var shipped = new XmlDocument();
        shipped.Load(Path.Combine(InnovatorServerHost.ServerFolder, "..", "013_ArasOAuthServer", "OAuthServer.config"));
        // Joins every clientRegistry element whose id starts with "InnovatorClient", which covers
        // both the web client and its host registrations, as raw XML.
        string registries = string.Concat(shipped.SelectNodes("//clientRegistry[starts-with(@id, 'InnovatorClient')]").Cast<XmlNode>().Select(node => node.OuterXml));
        // The shipped registrations point at certs/signing.pfx; the rewrite makes them use
        // signing.pfx, the file name this setup uses.
        OAuth = new OAuthServerHost(serverUrl + "InnovatorServer.aspx", Server.SigningCertificate, url: OAuthUrl, webClientRegistries: registries.Replace("certs/signing.pfx", "signing.pfx"));
        WebClient = new ClientHost(Server.SigningCertificate, serverUrl);
    }

    public InnovatorServerHost Server { get; }

    public string OAuthUrl { get; }

    public OAuthServerHost OAuth { get; }

    public ClientHost WebClient { get; }

    /// <summary>
    /// Disposes in the reverse order of creation, so each host stops before the one it calls.
    /// </summary>
    public void Dispose()
    {
        WebClient.Dispose();
        OAuth.Dispose();
        Server.Dispose();
    }
}

[Collection(nameof(WebClientPrograms))]
public class WebClientProgramsTests(WebClientPrograms programs)
{
    /// <summary>The sign-in page where 002's README starts it, which the shipped registration names.</summary>
    private const string SignInPage = "http://127.0.0.1:5123/OAuth/SignIn";

    private readonly HttpClient _webClient = programs.WebClient.Client;

    /// <summary>
    /// Turns key/value pairs into a form-url-encoded body; the sign-in test also uses it to build
    /// the authorize query string.
    /// </summary>
    private static FormUrlEncodedContent Form(params (string Key, string Value)[] values) =>
        new(values.Select(value => new KeyValuePair<string, string>(value.Key, value.Value)));

    [Fact]
    public async Task SignInAtTheOAuthServer_ReturnsToTheWebClientsPage_WhoseCodeRedeemsForTheUsersToken()
    {
        var page = await _webClient.GetStringAsync("/OAuth/SignIn");
        // The sign-in page embeds its OAuth settings as JSON in a "const oauth = ...;" script
        // line; the regex pulls out that JSON.
        var oauth = JsonDocument.Parse(Regex.Match(page, "const oauth = (.*);").Groups[1].Value).RootElement;
        // The PKCE verifier is 32 random bytes, base64url-encoded. Its SHA-256, also
        // base64url-encoded, is sent as the S256 challenge, and the verifier itself is sent later
        // when the code is redeemed.
        string verifier = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
        // The browser, as the page's script sends it to the login page and back.
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(programs.OAuthUrl) };
        var authorize = await browser.GetAsync(oauth.GetProperty("authorize").GetString() + "?" + await Form(("client_id", oauth.GetProperty("clientId").GetString()),
            ("response_type", "code"), ("scope", "openid Innovator"), ("redirect_uri", SignInPage),
            ("code_challenge", Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)))), ("code_challenge_method", "S256")).ReadAsStringAsync());
        var login = await browser.GetStringAsync(authorize.Headers.Location);
        // The ReturnUrl is HTML-decoded from the hidden field of the login page. The password
        // "admin" is encrypted with the server certificate's public key using PKCS#1 padding
        // before it is sent.
        var signedIn = await browser.PostAsync("Account/Login", Form(("Database", "Backend"), ("AuthenticationType", "local"), ("Username", "admin"),
            ("ReturnUrl", WebUtility.HtmlDecode(Regex.Match(login, "name=\"ReturnUrl\" value=\"([^\"]*)\"").Groups[1].Value)),
            ("__RequestVerificationToken", Regex.Match(login, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value),
            ("EncryptedPassword", Convert.ToBase64String(programs.Server.SigningCertificate.GetRSAPublicKey().Encrypt(Encoding.UTF8.GetBytes("admin"), RSAEncryptionPadding.Pkcs1)))));
        // After login, the OAuth server redirects to the return URL, which in turn redirects back
        // to the sign-in page with the code in its query.
        var back = (await browser.GetAsync(signedIn.Headers.Location)).Headers.Location;
        var returned = await _webClient.GetAsync(back.PathAndQuery);
        using var redeem = new HttpRequestMessage(HttpMethod.Post, oauth.GetProperty("token").GetString())
        {
            Content = Form(("grant_type", "authorization_code"), ("client_id", "InnovatorClient"), ("code", HttpUtility.ParseQueryString(back.Query)["code"]),
                ("redirect_uri", SignInPage), ("code_verifier", verifier)),
        };
        // The Origin header makes the token endpoint answer with the Access-Control-Allow-Origin
        // header asserted below.
        redeem.Headers.Add("Origin", "http://127.0.0.1:5123");
        var tokens = await browser.SendAsync(redeem);

        Assert.Equal(programs.OAuthUrl + "connect/authorize", oauth.GetProperty("authorize").GetString());
        Assert.StartsWith(SignInPage + "?code=", back.AbsoluteUri);
        Assert.Equal(HttpStatusCode.OK, returned.StatusCode);
        Assert.DoesNotContain("class=\"error\"", await returned.Content.ReadAsStringAsync());
        Assert.Equal("http://127.0.0.1:5123", tokens.Headers.GetValues("Access-Control-Allow-Origin").Single());
        var token = new JwtSecurityToken(JsonDocument.Parse(await tokens.Content.ReadAsStringAsync()).RootElement.GetProperty("access_token").GetString());
        Assert.Equal("admin", token.Subject);
        Assert.Equal("Backend", token.Claims.Single(claim => claim.Type == "database").Value);
    }

    [Fact]
    public async Task TypeScriptMethodsOfTheServer_AreBundledForTheTokensCookie()
    {
        await programs.Server.SendSoapAsync("ApplyAML", "<AML><Item type='Method' action='add'><name>ts_Add</name><method_type>TypeScript</method_type>"
            + "<template>05BE8A9355D04923A9A6859D580B385A</template><method_code>return args[0] + args[1];</method_code></Item></AML>");
        using var key = new HttpRequestMessage(HttpMethod.Get, "/typescript/GetMethodsKey");
        key.Headers.Authorization = new("Bearer", programs.Server.CreateToken("Backend"));
        var keyResponse = await _webClient.SendAsync(key);
        using var methods = new HttpRequestMessage(HttpMethod.Get, "/typescript/Methods?database=Backend");
        methods.Headers.Add("Cookie", keyResponse.Headers.GetValues("Set-Cookie").First().Split(';')[0]);

        var bundle = await (await _webClient.SendAsync(methods)).Content.ReadAsStringAsync();

        // The key response body parses as a date, and its Set-Cookie is what the Methods request
        // sends back.
        Assert.True(DateTime.TryParse(await keyResponse.Content.ReadAsStringAsync(), out _));
        // The back-reference \1 requires the same identifier on both sides, so the argument array
        // may be renamed in the bundle but both indexes must use one name.
        Assert.Matches(@"return (\w+)\[0\]\+\1\[1\]", bundle);
        Assert.Contains(" as ts_Add", bundle);
    }
}
