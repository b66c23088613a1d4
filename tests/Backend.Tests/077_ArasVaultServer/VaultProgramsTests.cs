/*
 * Runs the vault server in process behind a test client, with the Innovator server and the OAuth
 * server listening on loopback, and checks that files are uploaded, stored, located and
 * downloaded. The constructor builds the hosts in dependency order: first the server with passing
 * licences, then a self-signed vault certificate, then the OAuth host that trusts both. It writes
 * the server's signing certificate and the vault certificate into a temp root where the vault
 * program loads them by path, and starts the vault last. The tests upload by multipart AML, by the
 * simple /File upload and by an OData transaction, and download with broker tokens or a user's
 * access token. Dispose tears the hosts down in reverse order and deletes the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Backend.Tests.Support;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Backend.Tests.VaultServer;

/// <summary>
/// The vault server (077) as its Program builds it, with its shipped plug-ins (the simple upload), working
/// for the server (027) and the OAuth server (013), each as its own Program composes it and listening on
/// 127.0.0.1, on the shipped database: its files go to the shipped vault Default, and the simple upload
/// asks the server's ws/$token as the shipped vault administrator vadmin. The test's answer of the licence
/// service passes the concurrent user licence, which a user who is no administrator needs.
/// </summary>
[Collection(nameof(InnovatorServerHost))]
public sealed class VaultProgramsTests : IDisposable
{
    /// <summary>
    /// The URLs are chosen before any host is built, because each host's settings need the other's
    /// address.
    /// </summary>
    private readonly string _serverUrl = InnovatorServerHost.FreeLoopbackUrl();
    private readonly string _oauthUrl = InnovatorServerHost.FreeLoopbackUrl();
    /// <summary>
    /// The root holds the certificate files, and the vault stores its files here under the database
    /// name.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("vault").FullName;
    private readonly InnovatorServerHost _server;
    private readonly OAuthServerHost _oauth;
    private readonly IHost _vault;
    private readonly HttpClient _vaultClient;

    public VaultProgramsTests()
    {
        _server = new InnovatorServerHost(builder =>
        {
            InnovatorServerHost.PassFrameworkLicence(builder);
            // Only the concurrent user licence is passed. It lets the non-administrator reader log
            // on.
            PassingLicences.Register(builder, "Aras.ConcurrentUser");
        }, InnovatorServerHost.LoopbackSettings(_serverUrl, _oauthUrl), _serverUrl);
        using var rsa = RSA.Create(2048);
        // The certificate is valid from a day ago, so it is already valid when the hosts start.
        var vaultCertificate = new CertificateRequest("CN=VaultServer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(365));
        _oauth = new OAuthServerHost(_serverUrl + "InnovatorServer.aspx", _server.SigningCertificate, url: _oauthUrl, vaultCertificate: vaultCertificate);
        // The Cert export holds only the public certificate, while the PFX export of the vault
        // certificate carries its private key as well.
        File.WriteAllBytes(Path.Combine(_root, "oauth.crt"), _server.SigningCertificate.Export(X509ContentType.Cert));
        File.WriteAllBytes(Path.Combine(_root, "vault.pfx"), vaultCertificate.Export(X509ContentType.Pfx));
        _vault = VaultServerSettings.Start(VaultServerSettings.Create(_serverUrl + "InnovatorServer.aspx", _root, Path.Combine(_root, "oauth.crt"), Path.Combine(_root, "vault.pfx")));
        _vaultClient = _vault.GetTestClient();
    }

    public void Dispose()
    {
        _vault.Dispose();
        _oauth.Dispose();
        _server.Dispose();
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// This gives a 32-character id: n = 1 gives "B" followed by 30 zeros and a 1.
    /// </summary>
    private static string FileId(int n) => "B" + n.ToString("X31");

    private HttpRequestMessage AsAdmin(HttpRequestMessage request)
    {
        // The token comes from CreateToken for the Backend database with no user name given.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _server.CreateToken("Backend"));
        return request;
    }

    /// <summary>The vault's upload of the files (id, name, content) with the AML that adds them, with the caller's access token.</summary>
    internal static HttpRequestMessage Upload(string token, params (string Id, string Name, string Content)[] files)
    {
        // The XMLdata part carries the AML that adds the File items. Each file's content follows
        // as a part named by its id and carrying its file name.
        var form = new MultipartFormDataContent { { new StringContent("<AML>" + string.Concat(files.Select(file => $"<Item type='File' action='add' id='{file.Id}'><filename>{file.Name}</filename></Item>")) + "</AML>"), "XMLdata" } };
        foreach (var file in files)
        {
            form.Add(new StringContent(file.Content), file.Id, file.Name);
        }
        var upload = new HttpRequestMessage(HttpMethod.Post, "/VaultServer.aspx") { Content = form };
        // The SOAPAction header names the action that the vault forwards.
        upload.Headers.Add("SOAPAction", "ApplyAML");
        upload.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return upload;
    }

    [Fact]
    public async Task TwoFilesUploadedThroughTheVault_AreLocatedInTheVaultDefault_AndDownloadedAgainWithTheBrokersTokens()
    {
        var uploaded = await _vaultClient.SendAsync(Upload(_server.CreateToken("Backend"), (FileId(1), "a.txt", "first file"), (FileId(2), "b.txt", "second file")));

        Assert.Equal(HttpStatusCode.OK, uploaded.StatusCode);
        var located = await _server.SendSoapAsync("ApplyAML", $"<AML><Item type='File' action='get' id='{FileId(2)}' select='filename'>"
            + "<Relationships><Item type='Located' action='get' select='related_id(name)'/></Relationships></Item></AML>");
        Assert.Equal("Default", located.SelectSingleNode("//Item[@type='Located']/related_id/Item/name")?.InnerText);
        var downloaded = new List<string>();
        foreach (var id in new[] { FileId(1), FileId(2) })
        {
            // The broker returns its token wrapped in the JSON property d.
            using var issued = await _server.Client.PostAsync("/AuthenticationBroker.asmx/GetFileDownloadToken",
                new StringContent("{\"param\":{\"fileId\":\"" + id + "\",\"dbName\":\"Backend\"}}", Encoding.UTF8, "application/json"));
            var token = JsonDocument.Parse(await issued.Content.ReadAsStringAsync()).RootElement.GetProperty("d").GetString();
            // The fileName in the URL differs from the stored name, because the content is found
            // by fileId.
            downloaded.Add(await _vaultClient.GetStringAsync($"/VaultServer.aspx?fileId={id}&fileName=f.txt&dbName=Backend&token={token}"));
        }
        Assert.Equal(new[] { "first file", "second file" }, downloaded);
    }

    [Fact]
    public async Task AFileReadWithTheUsersAccessToken_IsAnsweredWhenTheUserMayGetIt_AndNotFoundOtherwise()
    {
        Assert.Equal(HttpStatusCode.OK, (await _vaultClient.SendAsync(Upload(_server.CreateToken("Backend"), (FileId(4), "open.txt", "open file"), (FileId(5), "closed.txt", "closed file")))).StatusCode);
        // The user reader with its alias identity, and a permission that lets only the file administrators get its items, given to the second file.
        var made = await _server.SendSoapAsync("ApplyAML", "<AML><Item type='User' action='add'><login_name>reader</login_name><logon_enabled>1</logon_enabled><Relationships><Item type='Alias' action='add'>"
            + "<related_id><Item type='Identity' action='add'><name>Reader</name><is_alias>1</is_alias></Item></related_id></Item></Relationships></Item>"
            + "<Item type='Permission' action='add' id='833DBC9751684374B927A7276BF390D4'><name>Closed</name><Relationships>"
            + "<Item type='Access' action='add'><related_id>4ACA79F318F7448A955AE595511AC789</related_id><can_get>1</can_get></Item></Relationships></Item>"
            + $"<Item type='File' action='edit' id='{FileId(5)}'><permission_id>833DBC9751684374B927A7276BF390D4</permission_id></Item></AML>");
        Assert.Null(made.SelectSingleNode("//faultstring")?.InnerText);

        // Read as the object model's file URL without a file token has it: with the user's access token.
        var read = new List<HttpResponseMessage>();
        foreach (var id in new[] { FileId(4), FileId(5) })
        {
            // No file token is given, so the vault must authorise the request through the
            // Authorization header.
            var request = new HttpRequestMessage(HttpMethod.Get, $"/VaultServer.aspx?dbName=Backend&fileId={id}&fileName=f.txt");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _server.CreateToken("Backend", "reader"));
            read.Add(await _vaultClient.SendAsync(request));
        }

        Assert.Equal("open file", await read[0].Content.ReadAsStringAsync());
        // A file the user may not get is answered as not found, not as forbidden.
        Assert.Equal(HttpStatusCode.NotFound, read[1].StatusCode);
    }

    [Fact]
    public async Task SimpleUpload_AsksTheServerForTheUsersVaultToken_AsTheShippedVaultAdministrator_AndStoresTheFile()
    {
        // The simple upload takes the raw body as the file, with its name and id in the query.
        var response = await _vaultClient.SendAsync(AsAdmin(new HttpRequestMessage(HttpMethod.Post, $"/File?file_name=c.txt&file_id={FileId(3)}") { Content = new StringContent("simple upload") }));

        Assert.Equal($"{{\"file_id\":\"{FileId(3)}\",\"error_string\":null}}", await response.Content.ReadAsStringAsync());
        // The file is searched for in every folder below the database's directory, so its exact
        // sub-path is not assumed.
        Assert.Equal("simple upload", File.ReadAllText(Directory.GetFiles(Path.Combine(_root, "Backend"), "c.txt", SearchOption.AllDirectories).Single()));
        var file = await _server.SendSoapAsync("ApplyAML", $"<AML><Item type='File' action='get' id='{FileId(3)}' select='filename,created_by_id'>"
            + "<Relationships><Item type='Located' action='get' select='file_version'/></Relationships></Item></AML>");
        Assert.Equal(("c.txt", "D68C7DF86C60B72BC4B739644881A3B6"), (file.SelectSingleNode("//Result/Item/filename")?.InnerText, file.SelectSingleNode("//Result/Item/created_by_id")?.InnerText));
        // The vault adds its Located without a version: the file's first.
        Assert.Equal("1", file.SelectSingleNode("//Item[@type='Located']/file_version")?.InnerText);
    }

    [Fact]
    public async Task AnODataTransaction_AddsTheFileOfItsBatchPart_LocatedInTheVaultDefault_OrNothingWhenThePartHasABadValue()
    {
        // Begins a transaction, uploads one chunk under the transaction id, and commits a batch
        // that adds the File. It returns the commit's response.
        async Task<HttpResponseMessage> UploadAndCommit(string id, string file)
        {
            HttpRequestMessage Call(string method, string transactionId, HttpContent content) =>
                AsAdmin(new HttpRequestMessage(HttpMethod.Post, "/odata/vault." + method) { Content = content, Headers = { { "transactionid", transactionId } } });
            var begin = await _vaultClient.SendAsync(AsAdmin(new HttpRequestMessage(HttpMethod.Post, "/odata/vault.BeginTransaction")));
            var transactionId = JsonDocument.Parse(await begin.Content.ReadAsStringAsync()).RootElement.GetProperty("transactionId").GetString();
            var chunk = new StringContent("odata upload");
            chunk.Headers.Add("Content-Disposition", "attachment; filename*=utf-8''o.txt");
            // "odata upload" is 12 bytes, so the inclusive range 0-11 of 12 covers the whole file
            // in one chunk.
            chunk.Headers.Add("Content-Range", "bytes 0-11/12");
            var upload = Call("UploadFile", transactionId, chunk);
            // The URI is replaced so that it carries the fileId query, which Call does not add.
            upload.RequestUri = new Uri("/odata/vault.UploadFile?fileId=" + id, UriKind.Relative);
            Assert.Equal(HttpStatusCode.OK, (await _vaultClient.SendAsync(upload)).StatusCode);
            // The multipart/mixed batch has a single part, boundary b, that posts the File JSON to
            // the server's OData endpoint.
            var batch = new StringContent($"--b\r\nContent-Type: application/http\r\n\r\nPOST {_serverUrl}odata/File HTTP/1.1\r\nContent-Type: application/json\r\n\r\n{file}\r\n--b--\r\n");
            batch.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/mixed; boundary=b");
            return await _vaultClient.SendAsync(Call("CommitTransaction", transactionId, batch));
        }

        // related_id names the vault that the later get shows is named Default.
        var committed = await UploadAndCommit(FileId(4), $"{{\"id\":\"{FileId(4)}\",\"filename\":\"o.txt\",\"file_size\":12,\"Located\":[{{\"related_id\":\"9B9840DFE6764316AD0E3C9FF5EEDADF\"}}]}}");
        // The file_version value "first" is not a number, so this commit is expected to fail and
        // add nothing.
        var refused = await UploadAndCommit(FileId(5), $"{{\"id\":\"{FileId(5)}\",\"filename\":\"p.txt\",\"Located\":[{{\"related_id\":\"9B9840DFE6764316AD0E3C9FF5EEDADF\",\"file_version\":\"first\"}}]}}");

        var answer = await committed.Content.ReadAsStringAsync();
        Assert.StartsWith("--b\r\nContent-Type: application/http\r\n\r\nHTTP/1.1 201 Created", answer);
        Assert.Contains($"\"id\":\"{FileId(4)}\"", answer);
        var located = await _server.SendSoapAsync("ApplyAML", $"<AML><Item type='File' action='get' id='{FileId(4)}' select='filename'>"
            + "<Relationships><Item type='Located' action='get' select='related_id(name)'/></Relationships></Item></AML>");
        Assert.Equal("Default", located.SelectSingleNode("//Item[@type='Located']/related_id/Item/name")?.InnerText);
        using var issued = await _server.Client.PostAsync("/AuthenticationBroker.asmx/GetFileDownloadToken",
            new StringContent("{\"param\":{\"fileId\":\"" + FileId(4) + "\",\"dbName\":\"Backend\"}}", Encoding.UTF8, "application/json"));
        var token = JsonDocument.Parse(await issued.Content.ReadAsStringAsync()).RootElement.GetProperty("d").GetString();
        Assert.Equal("odata upload", await _vaultClient.GetStringAsync($"/VaultServer.aspx?fileId={FileId(4)}&fileName=o.txt&dbName=Backend&token={token}"));
        Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
        var notAdded = await _server.SendSoapAsync("ApplyAML", $"<AML><Item type='File' action='get' id='{FileId(5)}'/></AML>");
        // The get answers with a fault because the refused File was not added.
        Assert.NotNull(notAdded.SelectSingleNode("//faultcode"));
    }
}
