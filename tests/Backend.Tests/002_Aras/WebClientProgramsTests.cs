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
        string serverUrl = InnovatorServerHost.FreeLoopbackUrl();
        OAuthUrl = InnovatorServerHost.FreeLoopbackUrl();
        Server = new InnovatorServerHost(builder =>
        {
            InnovatorServerHost.PassFrameworkLicence(builder);
            PassingLicences.Register(builder, "Aras.ConcurrentUser");
        }, new Dictionary<string, string> { ["OAuthServers:OAuthServer"] = OAuthUrl, ["OAuthClient:ServerLocation:Url"] = OAuthUrl }, serverUrl);
        var shipped = new XmlDocument();
        shipped.Load(Path.Combine(InnovatorServerHost.ServerFolder, "..", "013_ArasOAuthServer", "OAuthServer.config"));
        string registries = string.Concat(shipped.SelectNodes("//clientRegistry[starts-with(@id, 'InnovatorClient')]").Cast<XmlNode>().Select(node => node.OuterXml));
        OAuth = new OAuthServerHost(serverUrl + "InnovatorServer.aspx", Server.SigningCertificate, url: OAuthUrl, webClientRegistries: registries.Replace("certs/signing.pfx", "signing.pfx"));
        WebClient = new ClientHost(Server.SigningCertificate, serverUrl);
    }

    public InnovatorServerHost Server { get; }

    public string OAuthUrl { get; }

    public OAuthServerHost OAuth { get; }

    public ClientHost WebClient { get; }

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
    private readonly HttpClient _webClient = programs.WebClient.Client;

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

        Assert.True(DateTime.TryParse(await keyResponse.Content.ReadAsStringAsync(), out _));
        Assert.Matches(@"return (\w+)\[0\]\+\1\[1\]", bundle);
        Assert.Contains(" as ts_Add", bundle);
    }
}
