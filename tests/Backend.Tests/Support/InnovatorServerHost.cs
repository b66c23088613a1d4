using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Autofac;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Backend.Tests.Support;

/// <summary>Server tests run one after another: the server's customizations resolver is one per process.</summary>
[Xunit.CollectionDefinition(nameof(InnovatorServerHost), DisableParallelization = true)]
public sealed class InnovatorServerCollection
{
}

/// <summary>
/// The server (027) as its own Program and Startup compose it, hosted in process on ASP.NET
/// Core's test server, with the shipped InnovatorServer.config as its settings and its database
/// Backend on a stand-in database of its own made from the shipped schema. The access tokens are
/// checked against a signing certificate made for the host (the server's own OAuth client signs
/// with it, as the shipped settings have it sign with 013's); a test's settings go over the shipped
/// ones, and its Autofac registrations come after the server's (so they win). The client keeps the
/// session cookie the server sets. Given a URL, it listens there (Kestrel), where the other
/// programs reach it with their own HTTP clients.
/// </summary>
public sealed class InnovatorServerHost : IDisposable
{
    private readonly IHost _host;
    private readonly string _certificatePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".crt");

    public InnovatorServerHost(Action<ContainerBuilder> registrations = null, IDictionary<string, string> settings = null, string url = null)
    {
        // The server keeps its cache in the process's MemoryCache.Default, which the hosts of a test
        // run share: each host starts, as a server process does, with none.
        foreach (var entry in System.Runtime.Caching.MemoryCache.Default.ToList())
        {
            System.Runtime.Caching.MemoryCache.Default.Remove(entry.Key);
        }

        using (var rsa = RSA.Create(2048))
        {
            var request = new CertificateRequest("CN=OAuthServer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            SigningCertificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        }
        File.WriteAllBytes(_certificatePath, SigningCertificate.Export(X509ContentType.Cert));
        File.WriteAllBytes(_certificatePath + ".pfx", SigningCertificate.Export(X509ContentType.Pfx));

        var hostSettings = new Dictionary<string, string>
        {
            ["TokenValidation:Certificate:FilePath"] = _certificatePath,
            ["OAuthClient:Secret:Certificate:FilePath"] = _certificatePath + ".pfx",
            ["Databases:Backend:ConnectionString"] = Database.ConnectionString,
        };
        foreach (var setting in settings ?? new Dictionary<string, string>())
        {
            hostSettings[setting.Key] = setting.Value;
        }

        var context = new Aras.Server.HostBuilderContext
        {
            Args = Array.Empty<string>(),
            InnovatorServerConfigPath = "InnovatorServer.config",
            PluginsConfigPath = "InnovatorServer.Plugins.json",
            ReloadPluginsConfigOnChange = false,
        };
        _host = Aras.Server.Program.CreateHostBuilder(context)
            .UseContentRoot(ServerFolder)
            .ConfigureAppConfiguration(config => config.AddInMemoryCollection(hostSettings))
            .ConfigureWebHost(web => (url == null ? web.UseTestServer() : web.UseUrls(url)).UseContentRoot(ServerFolder))
            .ConfigureContainer<ContainerBuilder>(builder => registrations?.Invoke(builder))
            .Build();
        _host.Start();
        var server = url == null ? _host.GetTestServer() : null;
        Client = new HttpClient(new SessionCookies(server?.CreateHandler() ?? new SocketsHttpHandler { UseCookies = false })) { BaseAddress = server?.BaseAddress ?? new Uri(url) };
    }

    /// <summary>Passes the framework licence, as a test's own registration: tests begin behind it.</summary>
    public static void PassFrameworkLicence(ContainerBuilder builder) => builder.RegisterInstance<Aras.Server.Core.IFrameworkLicense>(new PassingFrameworkLicence());

    /// <summary>A URL on 127.0.0.1 at a port that is free now.</summary>
    public static string FreeLoopbackUrl()
    {
        using var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        return $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
    }

    /// <summary>The settings of a server listening at serverUrl whose OAuth server (013) listens at oauthUrl, as the other programs reach them.</summary>
    public static Dictionary<string, string> LoopbackSettings(string serverUrl, string oauthUrl) => new Dictionary<string, string>
    {
        ["OAuthServers:OAuthServer"] = oauthUrl,
        ["OAuthClient:ServerLocation:Url"] = oauthUrl,
        ["OperatingParameters:innovator_server_loopback_url"] = serverUrl + "InnovatorServer.aspx",
    };

    /// <summary>The server's project folder, its content root.</summary>
    public static string ServerFolder { get; } = FindServerFolder();

    public HttpClient Client { get; }

    public X509Certificate2 SigningCertificate { get; }

    public IServiceProvider Services => _host.Services;

    /// <summary>The server's database Backend.</summary>
    public TestDatabase Database { get; } = new TestDatabase();

    /// <summary>An access token as the OAuth server (013) issues it: issuer OAuthServer, audience Innovator, scope Innovator unless another is given, a local login.</summary>
    public string CreateToken(string database, string userName = "admin", string scope = "Innovator") => new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Issuer = "OAuthServer",
        Audience = "Innovator",
        Claims = new Dictionary<string, object> { ["scope"] = scope, ["database"] = database, ["username"] = userName, ["sub"] = userName, ["idp"] = "local" },
        Expires = DateTime.UtcNow.AddHours(1),
        SigningCredentials = new SigningCredentials(new X509SecurityKey(SigningCertificate), SecurityAlgorithms.RsaSha256),
    });

    /// <summary>
    /// Sends the body (AML, or any SOAP body) as that SOAP action to /InnovatorServer.aspx as the
    /// user, in the client's session, on the database Backend; answers the reply. The host's token
    /// goes as the user token (AUTHUSERTOKEN) a client of the download token broker sends: a bearer
    /// token also passes the certificate expiration filter, whose notices need the AML engine's add
    /// and delete. A bearer token given goes as a client of the OAuth server sends it instead.
    /// </summary>
    public async Task<XmlDocument> SendSoapAsync(string soapAction, string body, string userName = "admin", string bearerToken = null)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "/InnovatorServer.aspx") { Content = new StringContent(body, Encoding.UTF8, "text/xml") };
        request.Headers.Add("SOAPACTION", soapAction);
        if (bearerToken == null)
        {
            request.Headers.Add("AUTHUSERTOKEN", CreateToken("Backend", userName));
        }
        else
        {
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", bearerToken);
        }
        request.Headers.Add("DATABASE", "Backend");
        using var response = await Client.SendAsync(request);
        var reply = new XmlDocument();
        reply.LoadXml(await response.Content.ReadAsStringAsync());
        return reply;
    }

    public void Dispose()
    {
        Client.Dispose();
        _host.StopAsync().GetAwaiter().GetResult();
        _host.Dispose();
        Database.Dispose();
        File.Delete(_certificatePath);
        File.Delete(_certificatePath + ".pfx");
    }

    private static string FindServerFolder()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(folder.FullName, "027_ArasServer", "InnovatorServer.config")))
        {
            folder = folder.Parent;
        }

        return Path.Combine(folder.FullName, "027_ArasServer");
    }

    private sealed class PassingFrameworkLicence : Aras.Server.Core.IFrameworkLicense
    {
        public void Validate()
        {
        }
    }

    /// <summary>Sends the cookies the server set, as a browser does.</summary>
    private sealed class SessionCookies : DelegatingHandler
    {
        private readonly CookieContainer _cookies = new CookieContainer();

        public SessionCookies(HttpMessageHandler inner) : base(inner)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var cookies = _cookies.GetCookieHeader(request.RequestUri);
            if (cookies.Length > 0)
            {
                request.Headers.Add("Cookie", cookies);
            }

            var response = await base.SendAsync(request, cancellationToken);
            if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
            {
                foreach (var setCookie in setCookies)
                {
                    _cookies.SetCookies(request.RequestUri, setCookie);
                }
            }

            return response;
        }
    }
}
