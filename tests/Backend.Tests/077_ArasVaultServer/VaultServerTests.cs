/*
 * Hosts the vault server in memory through the ASP.NET Core test server and answers every outgoing
 * call it makes with an HttpListener on a free loopback port. Each test drives uploads and
 * downloads, then checks the vault folder on disk and the queue of calls that reached the fake
 * server. The constructor picks the port, starts the listener loop and writes a self-signed
 * certificate whose key also signs every bearer token. It then builds the host with settings
 * pointing at the listener and a temporary root folder. xUnit creates a new instance per test, so
 * each test gets its own port, key and folder, and Dispose removes them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Aras.Vault.Server;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using Serilog;
using Xunit;

namespace Backend.Tests.VaultServer;

/// <summary>
/// The vault in-process, with a listener on 127.0.0.1 playing the Innovator server, its OAuth
/// discovery and token endpoints and its AuthenticationBroker.asmx (until 027 runs).
/// </summary>
public sealed class VaultServerTests : IDisposable
{
    /// <summary>
    /// The same key backs the certificate written to oauth.cer and client.pfx and signs every token
    /// from Token, so token signatures and the certificate files handed to the settings belong
    /// together.
    /// </summary>
    private readonly RSA _key = RSA.Create(2048);
    /// <summary>
    /// Fresh temporary folder per instance, holding the certificate files and everything the vault
    /// stores; deleted recursively in Dispose.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("vault").FullName;
    private readonly HttpListener _listener = new();
    private readonly string _url;
    private readonly IHost _host;
    private readonly HttpClient _client;
    /// <summary>
    /// Every request the listener receives, as path, SOAPAction header and body joined by spaces,
    /// in arrival order; tests search it with Contains.
    /// </summary>
    public ConcurrentQueue<string> Calls { get; } = new();

    public VaultServerTests()
    {
        // Binding to port 0 lets the OS pick a free port; the probe is disposed at the end of the
        // block so the HttpListener can take that port.
        using (var probe = new TcpListener(IPAddress.Loopback, 0))
        {
            probe.Start();
            _url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        }
        _listener.Prefixes.Add(_url);
        _listener.Start();
        // The serve loop runs in the background for the instance's lifetime and ends when the
        // listener is closed.
        _ = Task.Run(ServeAsync);

        // Valid from a day ago to a day ahead, so small clock differences cannot make it not yet
        // valid during the test.
        var certificate = new CertificateRequest("CN=OAuthServer", _key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        File.WriteAllBytes(Path.Combine(_root, "oauth.cer"), certificate.Export(X509ContentType.Cert));
        File.WriteAllBytes(Path.Combine(_root, "client.pfx"), certificate.Export(X509ContentType.Pfx));
        // Startup reads the mimeTypeModule section of vault.config from the working directory.
        File.WriteAllText("vault.config", "<configuration><configSections><section name='mimeTypeModule' type='Aras.Vault.Core.MimeTypeModuleConfigurationSection, Aras.Vault.Server'/></configSections><mimeTypeModule><mimeTypes/></mimeTypeModule></configuration>");

        // The support helper's settings point the server URL at the listener and the vault at the
        // root and certificate files; the second collection enables the SimpleFileUpload plugin,
        // which the hosting-startup setting also loads for the /File test.
        _host = new HostBuilder()
            .ConfigureAppConfiguration(c => c.AddInMemoryCollection(Backend.Tests.Support.VaultServerSettings.Create(
                    _url + "Server/InnovatorServer.aspx", _root, Path.Combine(_root, "oauth.cer"), Path.Combine(_root, "client.pfx")))
                .AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["VaultServerPlugins:0:Name"] = "Aras.Vault.Server.Plugins.SimpleFileUpload",
                    ["VaultServerPlugins:0:Enabled"] = "true",
                }))
            .UseSerilog()
            .ConfigureWebHostDefaults(w => w.UseTestServer(o => o.AllowSynchronousIO = true)
                .UseSetting(WebHostDefaults.HostingStartupAssembliesKey, "Aras.Vault.Server.Plugins.SimpleFileUpload")
                .UseStartup<Startup>())
            .Build();
        // The host must be started before GetTestClient; that client sends requests in memory to
        // the test server, not over the loopback port.
        _host.Start();
        _client = _host.GetTestClient();
    }

    /// <summary>
    /// Issuer OAuthServer, audience OAuthServer/resources, scope Innovator and database db, valid
    /// from a minute ago for an hour, RS256-signed with _key; tests expect stored files under
    /// _root/db, matching the database claim.
    /// </summary>
    private string Token(string user = "admin") => new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
        "OAuthServer", "OAuthServer/resources",
        new[] { new Claim("scope", "Innovator"), new Claim("username", user), new Claim("database", "db") },
        DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddHours(1),
        new SigningCredentials(new RsaSecurityKey(_key), SecurityAlgorithms.RsaSha256)));

    /// <summary>
    /// Answers one request at a time until the listener closes; GetContextAsync then throws and the
    /// loop returns.
    /// </summary>
    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); } catch (Exception) { return; }
            var path = context.Request.Url.AbsolutePath;
            // The body is read whole first because both the recorded call and the routing below
            // look at it.
            var body = new StreamReader(context.Request.InputStream).ReadToEnd();
            Calls.Enqueue(path + " " + context.Request.Headers["SOAPAction"] + " " + body);
            string reply, type = "application/json";
            // Branch order matters: ws/$token and connect/token both end in token, so ws/$token
            // must be tested first; discovery sends the client to {_url}oauth/, whose
            // openid-configuration names token and jwks endpoints on this same listener.
            if (path.EndsWith("OAuthServerDiscovery.aspx"))
                reply = $"{{\"locations\":[{{\"uri\":\"{_url}oauth/\"}}]}}";
            else if (path.EndsWith("openid-configuration"))
                reply = $"{{\"issuer\":\"OAuthServer\",\"token_endpoint\":\"{_url}oauth/connect/token\",\"jwks_uri\":\"{_url}oauth/jwks\"}}";
            else if (path.EndsWith("jwks"))
                reply = "{\"keys\":[]}";
            else if (path.EndsWith("ws/$token"))
                reply = $"{{\"vault_access_token\":\"{Token()}\"}}";
            else if (path.EndsWith("token"))
                reply = $"{{\"access_token\":\"{Token("vadmin")}\",\"expires_in\":3600,\"token_type\":\"Bearer\"}}";
            else if (path.EndsWith("AuthenticationBroker.asmx"))
            {
                type = "text/xml";
                // Only a body containing a good-token element value gets a promoted admin token
                // with status 200; anything else gets a SOAP fault with status 500, the case where
                // the download test expects the vault to answer 500.
                reply = Soap(body.Contains(">good-token<")
                    ? $"<ValidateFileDownloadTokenAndPromoteAccessTokenResponse xmlns='http://tempuri.org/'><ValidateFileDownloadTokenAndPromoteAccessTokenResult>{Token()}</ValidateFileDownloadTokenAndPromoteAccessTokenResult></ValidateFileDownloadTokenAndPromoteAccessTokenResponse>"
                    : "<SOAP-ENV:Fault><faultcode>SOAP-ENV:Server</faultcode><faultstring>Invalid file download token</faultstring></SOAP-ENV:Fault>");
                context.Response.StatusCode = body.Contains(">good-token<") ? 200 : 500;
            }
            else
            {
                type = "text/xml";
                // Any other path is the server's SOAP endpoint: a FileType query gets one type
                // matching .txt names with text/plain, a VaultApplyAml call gets one File item per
                // added id, e.g. id="…01" becomes <Item type='File' id='…01'/>, and anything else
                // gets an empty Result.
                reply = Soap(body.Contains("type='FileType'")
                    ? "<Result><Item type='FileType' id='T1'><priority>1</priority><regular_expression>\\.txt$</regular_expression><mimetype>text/plain</mimetype><modified_on>2024-01-01T00:00:00</modified_on></Item></Result>"
                    : context.Request.Headers["SOAPAction"] == "VaultApplyAml"
                        ? "<Result>" + string.Concat(Regex.Matches(body, "<Item type=\"File\" action=\"add\" id=\"(\\w+)\"").Select(m => $"<Item type='File' id='{m.Groups[1].Value}'/>")) + "</Result>"
                        : "<Result/>");
            }
            var bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = type;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    /// <summary>
    /// Wraps a payload in a SOAP 1.1 envelope and body.
    /// </summary>
    private static string Soap(string body) =>
        $"<SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/'><SOAP-ENV:Body>{body}</SOAP-ENV:Body></SOAP-ENV:Envelope>";

    /// <summary>
    /// 32 upper-case hex digits, zero-padded: FileId(1) is 31 zeros then 1, FileId(10) ends in A.
    /// </summary>
    private static string FileId(int n) => n.ToString("X32");

    /// <summary>
    /// Posts one multipart ApplyAML request: an XMLdata part with an add Item per file, then one
    /// part per file named by its id and carrying its name and UTF-8 text, so Items and contents
    /// pair up by id.
    /// </summary>
    private async Task<HttpResponseMessage> Upload(params (string Id, string Name, string Text)[] files)
    {
        var items = string.Concat(files.Select(f => $"<Item type='File' action='add' id='{f.Id}'><filename>{f.Name}</filename></Item>"));
        var form = new MultipartFormDataContent { { new StringContent($"<AML>{items}</AML>"), "XMLdata" } };
        foreach (var f in files)
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(f.Text)), f.Id, f.Name);
        var request = new HttpRequestMessage(HttpMethod.Post, "/VaultServer.aspx") { Content = form };
        request.Headers.Add("SOAPAction", "ApplyAML");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token());
        return await _client.SendAsync(request);
    }

    /// <summary>
    /// With no extra query the request carries the bearer token; with a download-token query the
    /// Authorization header is left off, so only the query can authenticate it.
    /// </summary>
    private Task<HttpResponseMessage> Download(string id, string name, string query = "") =>
        _client.SendAsync(new HttpRequestMessage(HttpMethod.Get, $"/VaultServer.aspx?fileID={id}&fileName={name}{query}")
        {
            Headers = { Authorization = query == "" ? new AuthenticationHeaderValue("Bearer", Token()) : null }
        });

    [Fact]
    public async Task UploadedFileIsStoredInTheVaultFolderAndDownloadedBack()
    {
        var upload = await Upload((FileId(1), "a.txt", "first file"));

        Assert.Equal(HttpStatusCode.OK, upload.StatusCode);
        Assert.Equal("first file", File.ReadAllText(Directory.GetFiles(Path.Combine(_root, "db"), "a.txt", SearchOption.AllDirectories).Single()));
        // Located in the recorded VaultApplyAml body shows the vault reported where it stored the
        // file.
        Assert.Contains(Calls, c => c.Contains("VaultApplyAml") && c.Contains("Located"));
        var download = await Download(FileId(1), "a.txt");
        Assert.Equal("first file", await download.Content.ReadAsStringAsync());
        // text/plain comes from the fake FileType reply matching the .txt name.
        Assert.Equal("text/plain", download.Content.Headers.ContentType.MediaType);
    }

    [Fact]
    public async Task BatchUploadStoresEveryFile()
    {
        var upload = await Upload((FileId(2), "b.txt", "second"), (FileId(3), "c.bin", "third"));

        Assert.Equal(HttpStatusCode.OK, upload.StatusCode);
        Assert.Equal("third", await (await Download(FileId(3), "c.bin")).Content.ReadAsStringAsync());
        // Exactly two files under db, one per uploaded item, since each test starts with an empty
        // root.
        Assert.Equal(2, Directory.GetFiles(Path.Combine(_root, "db"), "*", SearchOption.AllDirectories).Length);
    }

    [Fact]
    public async Task DownloadTokenIsCheckedByTheAuthenticationBroker()
    {
        await Upload((FileId(4), "d.txt", "token file"));

        // Neither request has a bearer header; only good-token makes the broker return a token.
        var good = await Download(FileId(4), "d.txt", "&dbName=db&token=good-token");
        var bad = await Download(FileId(4), "d.txt", "&dbName=db&token=forged");

        Assert.Equal("token file", await good.Content.ReadAsStringAsync());
        Assert.Contains(Calls, c => c.Contains("AuthenticationBroker.asmx") && c.Contains("ValidateFileDownloadTokenAndPromoteAccessToken"));
        Assert.Equal(HttpStatusCode.InternalServerError, bad.StatusCode);
    }

    [Fact]
    public async Task RequestsWithoutTokenOrWithBadFileIdAreRefused()
    {
        // An empty POST without a token must be refused with 401.
        var post = await _client.PostAsync("/VaultServer.aspx", new StringContent(""));
        // A fileID of .. must be refused; no subfolder under _root proves nothing was written,
        // since the certificate files there are plain files.
        var upload = await Upload(("..", "x.txt", "x"));

        Assert.Equal(HttpStatusCode.Unauthorized, post.StatusCode);
        Assert.Contains("Illegal characters in fileID", await upload.Content.ReadAsStringAsync());
        Assert.Empty(Directory.GetDirectories(_root));
    }

    [Fact]
    public async Task ODataUploadChunkGoesIntoTheTransactionUntilRolledBack()
    {
        HttpRequestMessage Call(string method, string transactionId = null, HttpContent content = null)
        {
            // Each OData action is a POST to /odata/vault.<method> with a bearer token; the
            // transactionid header ties calls to one transaction.
            var request = new HttpRequestMessage(HttpMethod.Post, "/odata/vault." + method) { Content = content ?? new StringContent("") };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token());
            if (transactionId != null) request.Headers.Add("transactionid", transactionId);
            return request;
        }

        var begin = await _client.SendAsync(Call("BeginTransaction"));
        var transactionId = Regex.Match(await begin.Content.ReadAsStringAsync(), "\"transactionId\":\"([^\"]+)\"").Groups[1].Value;
        var chunk = new ByteArrayContent(Encoding.UTF8.GetBytes("chunk"));
        chunk.Headers.Add("Content-Disposition", "attachment; filename=e.txt");
        // The range covers all five bytes of "chunk", so this single chunk is the whole file.
        chunk.Headers.Add("Content-Range", "bytes 0-4/5");
        var upload = Call("UploadFile", transactionId, chunk);
        // The URI is replaced after Call builds the request so the fileId query can be added.
        upload.RequestUri = new Uri($"/odata/vault.UploadFile?fileId={FileId(5)}", UriKind.Relative);
        var uploaded = await _client.SendAsync(upload);
        // Checked on disk before rollback; the path is kept to assert afterwards that it lay under
        // .transactions.
        var inTransaction = Assert.Single(Directory.GetFiles(_root, "e.txt", SearchOption.AllDirectories));
        Assert.Equal("chunk", File.ReadAllText(inTransaction));
        // Rollback must delete the chunk, which the last assertion checks by finding no e.txt
        // anywhere under the root.
        await _client.SendAsync(Call("RollbackTransaction", transactionId));

        Assert.Equal(HttpStatusCode.OK, uploaded.StatusCode);
        Assert.Contains(".transactions", inTransaction);
        Assert.Empty(Directory.GetFiles(_root, "e.txt", SearchOption.AllDirectories));
    }

    [Fact]
    public async Task SimpleFileUploadTurnsARawBodyIntoAVaultFile()
    {
        var request = new HttpRequestMessage(HttpMethod.Post, $"/File?file_name=f.txt&file_id={FileId(6)}") { Content = new StringContent("simple upload") };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token());

        var response = await _client.SendAsync(request);

        Assert.Equal($"{{\"file_id\":\"{FileId(6)}\",\"error_string\":null}}", await response.Content.ReadAsStringAsync());
        // The plugin fetched a vault token from ws/$token for database db, which the fake answers
        // with vault_access_token.
        Assert.Contains(Calls, c => c.Contains("ws/$token") && c.Contains("\"db_name\":\"db\""));
        Assert.Equal("simple upload", File.ReadAllText(Directory.GetFiles(Path.Combine(_root, "db"), "f.txt", SearchOption.AllDirectories).Single()));
    }

    /// <summary>
    /// The host goes first, then closing the listener makes ServeAsync return, then the root folder
    /// is deleted with everything the vault wrote.
    /// </summary>
    public void Dispose()
    {
        _host.Dispose();
        _listener.Close();
        Directory.Delete(_root, true);
    }
}
