/*
 * Starts the server and the OAuth server as separate programs on free loopback ports, each told
 * the other's address, and logs in through them as real clients do: a raw password grant, the
 * browser login page, the object model's token providers and a vault download. The constructor
 * builds both hosts anew for every test. The OAuth host is built after the server because it needs
 * the server's address and signing certificate, and Dispose stops both. Helpers build the grant
 * request and the object model connection and read Result values from SOAP replies.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Aras.IOM;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions.Authentication;
using Backend.Tests.Support;
using Microsoft.AspNetCore.TestHost;
using Xunit;

namespace Backend.Tests.ArasServer;

/// <summary>
/// Logging in across the programs as their users do: the server (027) and the OAuth server (013)
/// each as its own Program composes it, listening on 127.0.0.1, where each reaches the other with
/// its own HTTP clients at the address its settings give (013's InnovatorServerUrl, the server's
/// OAuth server and loopback URL). The server signs in the shipped administrator (admin/admin).
/// </summary>
[Collection(nameof(InnovatorServerHost))]
public sealed class ProgramsLoginTests : IDisposable
{
    /// <summary>
    /// The id the server answers for the administrator, from both ValidateUser and getUserID.
    /// </summary>
    private const string AdminId = "D68C7DF86C60B72BC4B739644881A3B6";
    /// <summary>
    /// The password hash sent in grants as the administrator's credential; other hashes must fail.
    /// </summary>
    private const string AdminMd5 = "21232f297a57a5a743894a0e4a801fc3";
    /// <summary>
    /// Both addresses are chosen before either host starts, so each host can be configured with the
    /// other's address.
    /// </summary>
    private readonly string _serverUrl = InnovatorServerHost.FreeLoopbackUrl();
    private readonly string _oauthUrl = InnovatorServerHost.FreeLoopbackUrl();
    private readonly InnovatorServerHost _server;
    private readonly OAuthServerHost _oauth;
    private readonly X509Certificate2 _vaultCertificate;

    public ProgramsLoginTests()
    {
        // The server gets PassFrameworkLicence and settings that name both addresses, and it
        // listens at _serverUrl.
        _server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence, InnovatorServerHost.LoopbackSettings(_serverUrl, _oauthUrl), _serverUrl);
        using var rsa = RSA.Create(2048);
        // A self-signed vault certificate, valid from one day back for a year, so it is already
        // valid when created.
        _vaultCertificate = new CertificateRequest("CN=VaultServer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(365));
        // The OAuth host reaches the server at its InnovatorServer.aspx endpoint and is given the
        // server's signing certificate and the vault certificate.
        _oauth = new OAuthServerHost(_serverUrl + "InnovatorServer.aspx", _server.SigningCertificate, url: _oauthUrl, vaultCertificate: _vaultCertificate);
    }

    public void Dispose()
    {
        _oauth.Dispose();
        _server.Dispose();
    }

    private async Task<(int Status, JsonElement Body)> PasswordGrant(string userName, string password)
    {
        // A plain HttpClient that goes over the network, because the OAuth server listens on its
        // loopback port rather than in memory.
        using var client = new HttpClient();
        // A password grant as the client IOMApp asks for it, with scope Innovator and the database
        // as an extra form field.
        using var response = await client.PostAsync(_oauthUrl + "connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "password", ["client_id"] = "IOMApp", ["scope"] = "Innovator",
            ["username"] = userName, ["password"] = password, ["database"] = "Backend",
        }));
        // Returns the status together with the body parsed as JSON, so error replies can be read
        // as well; a body that is not JSON throws here.
        return ((int)response.StatusCode, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement);
    }

    /// <summary>
    /// The path is relative to Result, and "." reads Result's own text.
    /// </summary>
    private static string Result(System.Xml.XmlDocument reply, string path) => reply.SelectSingleNode("//Result/" + path)?.InnerText;

    [Fact]
    public async Task PasswordGrant_GivesATokenOfTheShippedAdministrator_WhichOpensASessionAtTheServer_UntilLogoff()
    {
        var grant = await PasswordGrant("admin", AdminMd5);
        var token = grant.Body.GetProperty("access_token").GetString();

        // The grant's token is sent as the bearer on three SOAP calls in turn: one opens the
        // session, one lists identities and one ends the session.
        var validateUser = await _server.SendSoapAsync("ValidateUser", "<Item/>", bearerToken: token);
        var identities = await _server.SendSoapAsync("GetIdentityList", "<Item/>", bearerToken: token);
        var logoff = await _server.SendSoapAsync("Logoff", "<logoff skip_unlock=\"1\"/>", bearerToken: token);

        // The token's subject is read without validating the token.
        Assert.Equal("admin", new JwtSecurityToken(token).Subject);
        // When this fails, the fault text becomes the message, so a refusal shows why.
        Assert.True(LoginTests.FaultString(validateUser) == null, LoginTests.FaultString(validateUser));
        Assert.Equal(AdminId, Result(validateUser, "id"));
        Assert.Equal("admin", Result(validateUser, "login_name"));
        // The administrator's alias, World, Administrators and Super User.
        Assert.Equal(4, Result(identities, ".").Split(',').Length);
        Assert.Equal("OK", Result(logoff, "."));
    }

    [Fact]
    public async Task PasswordGrant_IsRefusedWithTheServersFaults_AndAsksForTheServersPasswordHash()
    {
        // Three refusals: a hash other than AdminMd5 for a known user, AdminMd5 for an unknown
        // user, and an SHA-256 hex of the password.
        var wrongPassword = await PasswordGrant("admin", "0c9669ec677a29edba9daea8a68227df");
        var unknownUser = await PasswordGrant("nobody", AdminMd5);
        // Convert.ToHexString gives 64 uppercase hex digits, not the 32 digits of an MD5 hex, and
        // the server answers that it wants MD5.
        var sha256 = await PasswordGrant("admin", Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("admin"))));

        // The refusals carry status 400 with invalid_grant and put the server's own fault text in
        // error_description.
        Assert.Equal(400, wrongPassword.Status);
        Assert.Equal("invalid_grant", wrongPassword.Body.GetProperty("error").GetString());
        Assert.Equal("Authentication failed for admin.", wrongPassword.Body.GetProperty("error_description").GetString());
        Assert.Equal("Authentication failed for nobody.", unknownUser.Body.GetProperty("error_description").GetString());
        Assert.Equal("incompatible_hash_use_md5", sha256.Body.GetProperty("error").GetString());
    }

    [Fact]
    public async Task LoginPage_SignsTheAdministratorIn_AndShowsTheServersFaultForAWrongPassword()
    {
        // Redirects are not followed, so the authorize redirect and the login result can be
        // checked. The one client keeps the cookies the login page sets for the posts that follow.
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(_oauthUrl) };
        // The authorize request answers with a redirect to the login page, whose Location is
        // fetched next.
        var authorize = await client.GetAsync("connect/authorize?client_id=InnovatorClient&response_type=code&scope=openid%20Innovator&redirect_uri=http%3A%2F%2F127.0.0.1%2Fclient%2F");
        var page = await (await client.GetAsync(authorize.Headers.Location)).Content.ReadAsStringAsync();
        // The value attribute is HTML-encoded, so the ReturnUrl may carry entities such as &amp;
        // and is decoded before it is posted.
        var returnUrl = WebUtility.HtmlDecode(Regex.Match(page, "name=\"ReturnUrl\" value=\"([^\"]*)\"").Groups[1].Value);
        var antiforgery = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        // The password is encrypted with the public RSA key of the server's signing certificate,
        // using PKCS#1 padding, then encoded as Base64, so the form never carries it in clear.
        Task<HttpResponseMessage> Login(string password) => client.PostAsync("Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["ReturnUrl"] = returnUrl, ["Database"] = "Backend", ["AuthenticationType"] = "local", ["Username"] = "admin", ["__RequestVerificationToken"] = antiforgery,
            ["EncryptedPassword"] = Convert.ToBase64String(_server.SigningCertificate.GetRSAPublicKey().Encrypt(Encoding.UTF8.GetBytes(password), RSAEncryptionPadding.Pkcs1)),
        }));

        // The wrong password is posted first; the same ReturnUrl and antiforgery token are then
        // posted again with the right one.
        var refused = await Login("wrong");
        var signedIn = await Login("admin");

        // The page offers the configured database, already selected.
        Assert.Contains("<option value=\"Backend\" selected=\"selected\">Backend</option>", page);
        Assert.Contains("<p class=\"error\">Authentication failed for admin.</p>", await refused.Content.ReadAsStringAsync());
        // A successful login answers with a redirect straight back to the ReturnUrl, not with a
        // page.
        Assert.Equal(HttpStatusCode.Redirect, signedIn.StatusCode);
        Assert.Equal(returnUrl, signedIn.Headers.Location.OriginalString);
    }

    /// <summary>An object model connection as its users make one: the OAuth server the server names, and a password grant for the user.</summary>
    private HttpServerConnection Connection(string userName, string password)
    {
        // Discovery starts at the server's endpoint, which gives the token endpoint and the
        // protocol type that the authenticator needs.
        var document = new CacheableDiscoveryDocumentProvider(_serverUrl + "InnovatorServer.aspx").GetDiscoveryDocument();
        var tokens = new PasswordTokenProvider(new PasswordTokenProviderOptions
        {
            TokenEndpoint = document.TokenEndpoint, ClientId = "IOMApp", UserName = userName, Password = password, Database = "Backend",
        });
        return new HttpServerConnection(_serverUrl + "InnovatorServer.aspx", "Backend", new BearerTokenAuthenticator(tokens, document.ProtocolType), null, null);
    }

    [Fact]
    public async Task TheObjectModel_LogsTheShippedAdministratorIn_UntilLogout()
    {
        var connection = Connection("admin", "admin");
        // Login and Logout are synchronous, so they run on the thread pool and are awaited.
        var login = await Task.Run(connection.Login);
        var innovator = new Innovator(connection);
        var userId = innovator.getUserID();
        await Task.Run(connection.Logout);

        Assert.False(login.isError(), login.isError() ? login.getErrorString() : null);
        Assert.Equal(AdminId, userId);
        // After Logout, getUserID gives null, which shows the session is gone.
        Assert.Null(innovator.getUserID());
    }

    [Fact]
    public async Task TheObjectModel_IsRefusedWithTheServersFaults()
    {
        // The object model reports a refused grant as an InvalidOperationException.
        var wrongPassword = await Assert.ThrowsAsync<InvalidOperationException>(() => Task.Run(Connection("admin", "wrong").Login));
        var unknownUser = await Assert.ThrowsAsync<InvalidOperationException>(() => Task.Run(Connection("nobody", "admin").Login));

        // The message ends with the status, the OAuth error and the server's fault text, in that
        // order.
        Assert.EndsWith("(400) invalid_grant Authentication failed for admin.", wrongPassword.Message);
        Assert.EndsWith("(400) invalid_grant Authentication failed for nobody.", unknownUser.Message);
    }

    [Fact]
    public async Task TheVault_GetsTheAdministratorsFileThroughADownloadToken_WhichItRedeemsOnce()
    {
        const string FileId = "A1B2C3D4E5F60718293A4B5C6D7E8F90";
        // A fresh temporary vault root, deleted once both downloads are in.
        var root = Directory.CreateTempSubdirectory("vault").FullName;
        var certificates = Path.Combine(root, "certs");
        Directory.CreateDirectory(certificates);
        // oauth.crt holds only the server's signing certificate; vault.pfx holds the vault
        // certificate with its private key.
        File.WriteAllBytes(Path.Combine(certificates, "oauth.crt"), _server.SigningCertificate.Export(X509ContentType.Cert));
        File.WriteAllBytes(Path.Combine(certificates, "vault.pfx"), _vaultCertificate.Export(X509ContentType.Pfx));
        // The file as the vault stores an uploaded one (its folders from the id, as VaultTreeConfig 1,2,29 splits it).
        var folder = Directory.CreateDirectory(Path.Combine(root, "Backend", "A", "1B", FileId.Substring(3))).FullName;
        File.WriteAllText(Path.Combine(folder, "a.txt"), "vault file");
        // The FILE row gives the id its file name, a.txt, which the download URL also names.
        _server.Database.ExecuteSQL("INSERT INTO [innovator].[FILE] ([ID],[FILENAME]) VALUES ('" + FileId + "','a.txt')");
        // The vault is given the server's endpoint, the root and both certificate files, and
        // GetTestClient reaches it in memory.
        using var vault = VaultServerSettings.Start(VaultServerSettings.Create(_serverUrl + "InnovatorServer.aspx", root, Path.Combine(certificates, "oauth.crt"), Path.Combine(certificates, "vault.pfx")));
        var vaultClient = vault.GetTestClient();

        // The administrator's session asks the broker for a token, as the object model's getFileUrl does.
        await _server.SendSoapAsync("ValidateUser", "<Item/>");
        using var issued = await _server.Client.PostAsync("/AuthenticationBroker.asmx/GetFileDownloadToken",
            new StringContent("{\"param\":{\"fileId\":\"" + FileId + "\",\"dbName\":\"Backend\"}}", Encoding.UTF8, "application/json"));
        // The broker's JSON answer wraps the token under d.
        var token = JsonDocument.Parse(await issued.Content.ReadAsStringAsync()).RootElement.GetProperty("d").GetString();
        // The same URL, token included, is fetched twice.
        var download = "/VaultServer.aspx?fileId=" + FileId + "&fileName=a.txt&dbName=Backend&token=" + token;
        var first = await vaultClient.GetAsync(download);
        var second = await vaultClient.GetAsync(download);
        // GetAsync has already read both bodies, so the root can be deleted before the asserts.
        Directory.Delete(root, true);

        Assert.Equal("vault file", await first.Content.ReadAsStringAsync());
        // The second fetch finds the token used and fails with status 500 and this message.
        Assert.Equal(HttpStatusCode.InternalServerError, second.StatusCode);
        Assert.Contains("The download token is not valid for this file.", await second.Content.ReadAsStringAsync());
    }
}
