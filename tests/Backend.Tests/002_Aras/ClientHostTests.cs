/*
 * Runs the web client host on an in-memory test server and drives its endpoints over HTTP.
 * ClientHost builds a throwaway working folder before starting: symbolic links to the project's
 * page, script, node and module folders, a few small files the tests fetch, and a self-signed
 * certificate saved as signing.crt and signing.pfx. It then makes that folder the process's
 * current directory, and Dispose restores the old one. The collection definition gives every test
 * in the collection one shared ClientHost. Each test sends requests through the shared HttpClient,
 * and some of them carry back the cookie that an earlier response set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.IO.Abstractions;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Aras.Client;
using Aras.Client.JavaScript;
using Aras.IOM.ServerExtensions;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Backend.Tests.ArasClient;

/// <summary>
/// Parallel runs are turned off because ClientHost changes the current directory, which every
/// thread of the process shares; a test running beside it would resolve relative paths in the wrong
/// folder.
/// </summary>
[CollectionDefinition(nameof(ClientHost), DisableParallelization = true)]
public class ClientHostCollection : ICollectionFixture<ClientHost> { }

/// <summary>
/// The web client host as Program builds it, on a test server. It reads its config and content
/// from the working directory, so this makes one (views, pages, esbuild and dojo linked from the part)
/// and changes into it; the token certificate is made here. Given a server, it takes that server's
/// OAuth certificate and asks that server (its TypeScript methods, the OAuth server it names) in
/// place of the one its ServerConfig.xml names.
/// </summary>
public sealed class ClientHost : IDisposable
{
    /// <summary>
    /// A fresh temporary folder for each host; Dispose deletes it with everything in it.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("client-host").FullName;
    /// <summary>
    /// This is read when the field is initialised, before the constructor body calls
    /// SetCurrentDirectory, so it holds the directory Dispose has to return to.
    /// </summary>
    private readonly string _previous = Directory.GetCurrentDirectory();
    /// <summary>
    /// Signs the tokens that Token() issues; it is either the certificate the caller passed or one
    /// made in the constructor.
    /// </summary>
    private readonly X509Certificate2 _certificate;
    private readonly IHost _host;

    /// <summary>
    /// xUnit builds the fixture through this constructor: with no certificate a self-signed one is
    /// made, and with no server URL the TypeScript methods are read from the file system.
    /// </summary>
    public ClientHost() : this(null, null)
    {
    }

    internal ClientHost(X509Certificate2 signingCertificate, string serverUrl)
    {
        // Walks up from the output folder until a folder contains 002_Aras/002_Aras.csproj.
        // TrimEnd is needed because BaseDirectory ends in a slash: GetDirectoryName("/a/b/") gives
        // "/a/b", which goes nowhere, while "/a/b" gives "/a". If no folder matches,
        // GetDirectoryName eventually returns null and Path.Combine throws.
        string part = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(part, "002_Aras", "002_Aras.csproj"))) part = Path.GetDirectoryName(part.TrimEnd('/'));
        part = Path.Combine(part, "002_Aras");
        // Each link has the same relative path in the working folder as in the project.
        // CreateSymbolicLink does not create missing parents, so folders such as Modules and
        // javascript are made first.
        foreach (var link in new[] { "pages", "scripts", "nodejs", "javascript/dojo", "Modules/aras.innovator.core.Form", "Modules/aras.innovator.core.License", "Modules/aras.innovator.AuthenticationFramework" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_folder, link)));
            Directory.CreateSymbolicLink(Path.Combine(_folder, link), Path.Combine(part, link));
        }
        // The config's certificate paths point into a sibling project's certs folder; removing
        // that prefix makes them relative to the working folder, where the certificate files are
        // written below.
        Write("InnovatorClient.config", File.ReadAllText(Path.Combine(part, "InnovatorClient.config")).Replace("../013_ArasOAuthServer/certs/", ""));
        Write("InnovatorClient.Plugins.json", "{}");
        // A Razor view that echoes the name query value;
        // ModuleViewIsFoundInItsFolderAndAMissingViewFails requests it as /Modules/demo/Hello.
        Write("Modules/demo/Views/Hello.cshtml", "@model Microsoft.AspNetCore.Http.IQueryCollection\nHello @Model[\"name\"]");
        // The only picture the image browser test expects under images/parts.
        Write("images/parts/gear.svg", "<svg/>");
        // Served by the caching test and concatenated by the include test, whose expected output
        // starts with this exact text.
        Write("javascript/demo.js", "var x = 1;");
        // The TypeScript source that the file-system bundle provider compiles for
        // TypeScriptMethodsAreCompiledForTheTokensCookieOnly.
        Write("databaseMethods/m.ts", "export const add = (a: number, b: number): number => a + b;");
        // The key is used only when no signing certificate was passed in.
        using var rsa = RSA.Create(2048);
        // The validity window runs from a day before now to a day after, so the certificate is
        // valid at the moment tokens are signed and checked.
        _certificate = signingCertificate ?? new CertificateRequest("CN=OAuthServer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // The public part is written alone (.crt), then together with its private key (.pfx).
        File.WriteAllBytes(Path.Combine(_folder, "signing.crt"), _certificate.Export(X509ContentType.Cert));
        File.WriteAllBytes(Path.Combine(_folder, "signing.pfx"), _certificate.Export(X509ContentType.Pfx));

        // The directory must be changed before the host is built, because the host reads its
        // config and content from the working directory. With a server URL, PostConfigure runs
        // after all Configure actions, so its URL wins over the one in ServerConfig.xml. The `_ =`
        // discards the IServiceCollection that either branch returns.
        Directory.SetCurrentDirectory(_folder);
        // Without a server the methods come from the file system, the provider the host takes when
        // the operating parameter GetTypeScriptMethodsFromFS is true.
        _host = Program.CreateHostBuilder(Array.Empty<string>())
            .ConfigureWebHost(webHost => webHost.UseTestServer())
            .ConfigureServices(services => _ = serverUrl == null
                ? services.AddSingleton<ITypeScriptBundleProvider>(new TypeScriptFileSystemBundleProvider(new FileSystem(), Path.Combine(_folder, "databaseMethods")))
                : services.PostConfigure<ServerConnectionConfiguration>(options => options.InnovatorServerUrl = serverUrl + "InnovatorServer.aspx"))
            .Start();
    }

    /// <summary>
    /// Creates the file's parent folders under _folder before writing. For example,
    /// "images/parts/gear.svg" creates images/parts and writes gear.svg into it.
    /// </summary>
    private void Write(string path, string text) =>
        File.WriteAllText(Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_folder, path))).FullName + "/" + Path.GetFileName(path), text);

    /// <summary>
    /// The client sends its requests to the in-memory test server, so no network port is opened.
    /// </summary>
    public HttpClient Client => _host.GetTestClient();

    /// <summary>
    /// Issues an RS256 JSON web token signed with _certificate, valid for one hour. Its issuer,
    /// audience and scope, username and database claims are what the methods key endpoint is given
    /// in the TypeScript test.
    /// </summary>
    public string Token() => new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Issuer = "OAuthServer",
        Audience = "OAuthServer/resources",
        Expires = DateTime.UtcNow.AddHours(1),
        Claims = new Dictionary<string, object> { ["scope"] = "Innovator", ["username"] = "admin", ["database"] = "DB1" },
        SigningCredentials = new SigningCredentials(new X509SecurityKey(_certificate), SecurityAlgorithms.RsaSha256),
    });

    /// <summary>
    /// The host is stopped before the directory is restored and the folder deleted, so nothing is
    /// still serving from the folder when it is removed.
    /// </summary>
    public void Dispose()
    {
        _host.Dispose();
        Directory.SetCurrentDirectory(_previous);
        Directory.Delete(_folder, true);
    }
}

/// <summary>
/// The primary constructor receives the one ClientHost that the collection shares, so state one
/// test leaves on the server, such as stored forms, can be seen by the others.
/// </summary>
[Collection(nameof(ClientHost))]
public class ClientHostTests(ClientHost host)
{
    private readonly HttpClient _client = host.Client;

    private Task<string> Get(string url) => _client.GetStringAsync(url);

    /// <summary>
    /// A cookie, when given, is sent as a raw Cookie header; it is usually one that Cookie() took
    /// from an earlier response.
    /// </summary>
    private Task<HttpResponseMessage> Send(HttpMethod method, string url, string cookie = null, HttpContent content = null)
    {
        var request = new HttpRequestMessage(method, url) { Content = content };
        if (cookie != null) request.Headers.Add("Cookie", cookie);
        return _client.SendAsync(request);
    }

    private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

    /// <summary>
    /// Keeps only the name=value part of the first Set-Cookie header: "a=b; path=/" becomes "a=b".
    /// GetValues throws when the response sets no cookie.
    /// </summary>
    private static string Cookie(HttpResponseMessage response) => response.Headers.GetValues("Set-Cookie").First().Split(';')[0];

    [Fact]
    public async Task FormIsRenderedOnceForItsCookieAndABadListIsRefused()
    {
        // A form for formId F1 in mode new, with a single text field named item_number; the JSON
        // values hold XML strings.
        const string form = @"{""JSInfo"":""<js_info><formId>F1</formId><mode>new</mode></js_info>"",
          ""FormInfo"":""<Item type='Form'><name>Part_Form</name><Relationships><Item type='Body'><Relationships><Item type='Field'><name>item_number</name><field_type>text</field_type></Item></Relationships></Item></Relationships></Item>"",
          ""AllLanguages"":""<Item></Item>"",""ListInfo"":""<Item></Item>"",""FilterListInfo"":""<Item></Item>""}";
        // The response sets the cookie under which the server keeps this posted form.
        var posted = await Send(HttpMethod.Post, "/Modules/aras.innovator.core.Form/PostForm", content: Json(form));
        const string get = "/scripts/virtualgetform?formId=F1&mode=new";

        var html = await (await Send(HttpMethod.Get, get, Cookie(posted))).Content.ReadAsStringAsync();

        Assert.Contains("<title>Part_Form</title>", html);
        Assert.Contains("<div id=\"item_number\" class=\"text\"", html);
        // A second GET with the same cookie gives 404, so the stored form is handed out only once.
        Assert.Equal(HttpStatusCode.NotFound, (await Send(HttpMethod.Get, get, Cookie(posted))).StatusCode);
        // Only ListInfo changes, from <Item></Item> to <Item/>, and that is enough to make the
        // post fail. The server's exception reaches the caller through the test server and
        // surfaces as an AggregateException.
        await Assert.ThrowsAsync<AggregateException>(() => Send(HttpMethod.Post, "/Modules/aras.innovator.core.Form/PostForm", content: Json(form.Replace(@"""ListInfo"":""<Item></Item>""", @"""ListInfo"":""<Item/>"""))));
    }

    [Fact]
    public async Task LicenceFormNeedsTheProductKeyAndABadActionIsRefused()
    {
        await Send(HttpMethod.Post, "/Modules/aras.innovator.core.License/PostLicenseForm", content: Json(@"{""ActionName"":""1"",""ActivationKey"":""K1"",""PostData"":""AAAA""}"));

        // Rendering needs the product key and fails inside its public key getter; the stack trace
        // shows where it fails.
        var refused = await Assert.ThrowsAnyAsync<Exception>(() => Get("/scripts/VirtualGetLicenseForm?ActionName=1&ActivationKey=K1"));
        Assert.Contains("CryptoKey.Provider.get_RsaPublicKeyXmlString", refused.StackTrace);
        // ActionName 7 is refused outright, with the message checked below.
        var invalid = await Assert.ThrowsAnyAsync<Exception>(() => Send(HttpMethod.Post, "/Modules/aras.innovator.core.License/PostLicenseForm", content: Json(@"{""ActionName"":""7"",""ActivationKey"":""K1"",""PostData"":""AAAA""}")));
        Assert.Equal("ActionName is invalid", invalid.Message);
    }

    /// <summary>
    /// Posts the pairs as URL-encoded form fields to the schema helper and returns the response
    /// body as text.
    /// </summary>
    private async Task<string> Schema(params (string, string)[] form) =>
        await (await Send(HttpMethod.Post, "/Modules/aras.innovator.TDF/HttpHandlers/XmlSchemaHelper.ashx",
            content: new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))))).Content.ReadAsStringAsync();

    [Fact]
    public async Task XmlIsValidatedWithTheArasSchemaAndABrokenSchemaIsReported()
    {
        // The schema imports urn:aras without a location, so the definition of aras:block has to
        // come from the handler's own schema.
        const string schema = "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:aras='urn:aras' targetNamespace='urn:doc' elementFormDefault='qualified'><xs:import namespace='urn:aras'/>"
            + "<xs:element name='doc'><xs:complexType><xs:sequence><xs:element ref='aras:block'/></xs:sequence></xs:complexType></xs:element></xs:schema>";

        // The doc element allows only aras:block, so an oops child fails validation.
        Assert.Contains("invalid child element 'oops'", await Schema(("action", "ValidateSchemaElementXml"), ("defaultSchemaXml", schema), ("schemaElementXml", "<doc xmlns='urn:doc'><oops/></doc>")));
        // The handler answers with the node type of the prefixed name as plain text.
        Assert.Equal("50", await Schema(("action", "GetNodeTypeByNodeName"), ("defaultSchemaXml", schema), ("nodeNameWithPrefix", "aras:block")));
        // A truncated schema is not thrown back; its parse error is returned as text.
        Assert.Contains("Unexpected end of file", await Schema(("action", "ValidateSchema"), ("defaultSchemaXml", "<xs:schema")));
    }

    [Fact]
    public async Task WorksheetsBecomeAWorkbookWithoutCellsOutsideTheGrid()
    {
        // The second cell's RowIndex of -1 lies outside the grid and must not be written.
        var response = await Send(HttpMethod.Post, "/ExcelConverter", content: Json(
            @"[{""Title"":""Parts"",""WorksheetCells"":[{""ColumnIndex"":0,""RowIndex"":0,""Value"":""P-1""},{""ColumnIndex"":0,""RowIndex"":-1,""Value"":""Skipped""}]}]"));

        // An xlsx file is a zip archive; joining the text of every entry gives one string to
        // search for the sheet name and the values.
        using var zip = new ZipArchive(await response.Content.ReadAsStreamAsync());
        string xml = string.Concat(zip.Entries.Select(e => new StreamReader(e.Open()).ReadToEnd()));
        Assert.Contains("name=\"Parts\"", xml);
        Assert.Contains("P-1", xml);
        Assert.DoesNotContain("Skipped", xml);
    }

    [Fact]
    public async Task WorkbookCellsAreNamedByColumnLettersAndEachColumnHasItsOwnWidth()
    {
        // Column index 27 (zero-based) is the 28th column: 27 = 26 + 1 gives the letters A then B,
        // so AB. RowIndex 1 is row 2. Only column index 1 is given a width of 40.
        var response = await Send(HttpMethod.Post, "/ExcelConverter", content: Json(
            @"[{""Title"":""Parts"",""WorksheetCells"":[{""ColumnIndex"":0,""RowIndex"":0,""Value"":""P-1""},{""ColumnIndex"":27,""RowIndex"":1,""Value"":""Q""}],""ColumnsSettings"":[{""ColumnIndex"":1,""Width"":40}]}]"));
        using var file = new MemoryStream();
        await (await response.Content.ReadAsStreamAsync()).CopyToAsync(file);

        using var workbook = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(file, false);
        var sheet = workbook.WorkbookPart.WorksheetParts.Single().Worksheet;
        var cells = sheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>().ToList();
        var columns = sheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Column>().ToList();
        Assert.Equal(("A1", "P-1"), (cells[0].CellReference.Value, cells[0].CellValue.Text));
        Assert.Equal(("AB2", "Q"), (cells[^1].CellReference.Value, cells[^1].CellValue.Text));
        // There is one col element per column from 1 to 28, each with equal min and max, so every
        // column carries its own width and the first two differ.
        Assert.Equal(Enumerable.Range(1, 28).Select(i => ((uint)i, (uint)i)), columns.Select(c => (c.Min.Value, c.Max.Value)));
        Assert.NotEqual(columns[0].Width.Value, columns[1].Width.Value);
    }

    [Fact]
    public void ADateCellHoldsAnInvariantNumberUnderAGermanCulture()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // The German culture writes decimals with a comma. The finally block puts the old culture
        // back even if Convert throws, since the culture is shared with later tests on this
        // thread.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        using var file = new MemoryStream();
        try
        {
            // The converter is called directly on a memory stream, without going through the host.
            new Aras.Client.ExcelConverter.JsonToExcelConverter(new[] { new Aras.Client.ExcelConverter.Models.Worksheet { Title = "Dates", WorksheetCells = new[] { new Aras.Client.ExcelConverter.Models.WorksheetCell { Type = "date", Value = "2024-01-02T12:00:00" } } } }, file).Convert();
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }

        using var workbook = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(file, false);
        // The date is stored as an Excel day number with a period as the separator; noon adds half
        // a day, so the value ends in .5.
        Assert.Equal("45293.5", workbook.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.CellValue>().Single().Text);
    }

    [Fact]
    public async Task ImageBrowserListsPicturesAndAPathOutsideFallsBackToImages()
    {
        Assert.Contains("<li path=\"images/parts\">parts</li>", await (await Send(HttpMethod.Post, "/scripts/InnovatorClient.asmx/GetXmlForImageBrowserDirectoryViewer?path=")).Content.ReadAsStringAsync());
        // Image URLs are relative to the page that lists them, two folders up from it.
        Assert.Contains("<tr url=\"../../images/parts/gear.svg\"><td>gear.svg</td><td>SVG</td>", await (await Send(HttpMethod.Post, "/scripts/InnovatorClient.asmx/GetDataForImageViewer?path=images/parts")).Content.ReadAsStringAsync());
        // A path that climbs above the root gives an empty table instead of a listing.
        Assert.Contains("<GridXml><table /></GridXml>", await (await Send(HttpMethod.Post, "/scripts/InnovatorClient.asmx/GetDataForImageViewer?path=../../etc")).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task TimeZoneNamesAreMappedAndAnUnknownNameGivesEmpty()
    {
        // A Windows zone name is mapped to its IANA name; a name with no mapping gives an empty
        // body.
        Assert.Equal("Europe/Berlin", await Get("/TimeZone/GetOlsonTimeZoneName?windowsTimeZoneName=W. Europe Standard Time"));
        Assert.Equal("", await Get("/TimeZone/GetWindowTimeZoneName?olsonTimeZoneName=Nowhere/City"));
    }

    [Fact]
    public async Task TypeScriptMethodsAreCompiledForTheTokensCookieOnly()
    {
        // The bearer token is exchanged for a cookie, and that cookie alone must authorise the
        // request for the methods.
        var key = new HttpRequestMessage(HttpMethod.Get, "/typescript/GetMethodsKey");
        key.Headers.Authorization = new("Bearer", host.Token());
        var keyResponse = await _client.SendAsync(key);

        var methods = await Send(HttpMethod.Get, "/typescript/Methods?database=DB1", Cookie(keyResponse));

        Assert.Contains("export{", await methods.Content.ReadAsStringAsync());
        // The compiled bundle ends with a source map comment that points at GetMapFile for the
        // same database.
        Assert.EndsWith("//# sourceMappingURL=GetMapFile?database=DB1", await methods.Content.ReadAsStringAsync());
        // Without the cookie the same request is refused with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Get, "/typescript/Methods?database=DB1")).StatusCode);
    }

    [Fact]
    public async Task FormatsComeFromTheLocalesDojoDataAndALocaleWithoutDataFromTheRoot()
    {
        const string handler = "/HttpHandlers/LocalizationDataFormatHandler.ashx?type=";

        Assert.Contains("\"dateFormat-medium\":\"MMM d, y\"", await Get(handler + "Date&locale=en"));
        Assert.Contains("\"dateFormat-medium\":\"dd.MM.y\"", await Get(handler + "Date&locale=de"));
        Assert.Contains("\"currencyFormat\":\"#,##0.00\u00a0¤\"", await Get(handler + "Number&locale=de"));
        // A locale with no data of its own gets a format that differs from the de and en ones; the
        // name of the test says it comes from the root.
        Assert.Contains("\"currencyFormat\":\"¤\u00a0#,##0.00\"", await Get(handler + "Number&locale=xx-zz"));
        Assert.Contains("\"currencyFormat\":\"¤#,##0.00;(¤#,##0.00)\"", await Get(handler + "Number&locale=!!"));
    }

    [Fact]
    public async Task PdfViewerStopsAtTheMissingViewerLicence()
    {
        // The file URL points at port 1 on loopback. The expected error is the missing operating
        // parameter, so the request stops before any file download is attempted.
        var refused = await Send(HttpMethod.Get, "/HttpHandlers/ConvertPdfToXOD.ashx?action=page_count&file=http://127.0.0.1:1/a.pdf");

        Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
        Assert.Contains("\"message\":\"Operating parameter for PDFTron user is missing.\"", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SaltedUrlsAreCachedForAYearUnlessNoCacheIsAsked()
    {
        // The caching check answers with a GUID.
        Assert.True(Guid.TryParse(await Get("/scripts/CheckCachingMechanism.aspx"), out _));
        // A path starting with /X-salt=…-X/ serves the file under it with a cache lifetime of
        // 31536000 seconds, which is 365 × 86400, one year.
        Assert.Equal("public, max-age=31536000", (await Send(HttpMethod.Get, "/X-salt=std_1.0.0.0-X/javascript/demo.js")).Headers.CacheControl.ToString());
        Assert.Equal("no-store, private", (await Send(HttpMethod.Get, "/X-salt=std_1.0.0.0-X/javascript/demo.js?arasCacheControl=noCache")).Headers.CacheControl.ToString());
    }

    [Fact]
    public async Task IncludeJoinsScriptsAndSvgsButNoFileOutsideTheRoot()
    {
        // classes=demo brings in javascript/demo.js, and svg=parts/gear brings in
        // images/parts/gear.svg wrapped in a window.ArasSvg assignment. The files path that climbs
        // above the root adds nothing to the output.
        var script = await Get("/javascript/include.aspx?classes=demo&svg=parts/gear&files=../../../../../../etc/passwd");

        Assert.Equal("var x = 1;\nwindow.ArasSvg = window.ArasSvg || {}; window.ArasSvg[\"parts/gear\"] = \"<svg/>\";\n", script);
    }

    [Fact]
    public async Task ModuleViewIsFoundInItsFolderAndAMissingViewFails()
    {
        // The view is found under Modules/demo/Views. A missing view throws in the server, and
        // that exception reaches the client.
        Assert.Equal("Hello Ann", await Get("/Modules/demo/Hello?name=Ann"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => Get("/Modules/demo/Missing"));
    }
}
