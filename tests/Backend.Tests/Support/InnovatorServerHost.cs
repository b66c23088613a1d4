using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Autofac;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Backend.Tests.Support;

/// <summary>
/// The server (027) as its own Program and Startup compose it, hosted in process on ASP.NET
/// Core's test server, with the shipped InnovatorServer.config as its settings. The access tokens
/// are checked against a signing certificate made for the host; a test's settings go over the
/// shipped ones, and its Autofac registrations come after the server's (so they win).
/// </summary>
public sealed class InnovatorServerHost : IDisposable
{
    private readonly IHost _host;
    private readonly string _certificatePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".crt");

    public InnovatorServerHost(Action<ContainerBuilder> registrations = null, IDictionary<string, string> settings = null)
    {
        using (var rsa = RSA.Create(2048))
        {
            var request = new CertificateRequest("CN=OAuthServer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            SigningCertificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        }
        File.WriteAllBytes(_certificatePath, SigningCertificate.Export(X509ContentType.Cert));

        var hostSettings = new Dictionary<string, string> { ["TokenValidation:Certificate:FilePath"] = _certificatePath };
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
            .ConfigureWebHost(web => web.UseContentRoot(ServerFolder).UseTestServer())
            .ConfigureContainer<ContainerBuilder>(builder => registrations?.Invoke(builder))
            .Build();
        _host.Start();
        Client = _host.GetTestClient();
    }

    /// <summary>The server's project folder, its content root.</summary>
    public static string ServerFolder { get; } = FindServerFolder();

    public HttpClient Client { get; }

    public X509Certificate2 SigningCertificate { get; }

    public IServiceProvider Services => _host.Services;

    /// <summary>An access token as the OAuth server (013) issues it: issuer OAuthServer, audience and scope Innovator.</summary>
    public string CreateToken(string database, string userName = "admin") => new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Issuer = "OAuthServer",
        Audience = "Innovator",
        Claims = new Dictionary<string, object> { ["scope"] = "Innovator", ["database"] = database, ["username"] = userName, ["sub"] = userName },
        Expires = DateTime.UtcNow.AddHours(1),
        SigningCredentials = new SigningCredentials(new X509SecurityKey(SigningCertificate), SecurityAlgorithms.RsaSha256),
    });

    public void Dispose()
    {
        Client.Dispose();
        _host.StopAsync().GetAwaiter().GetResult();
        _host.Dispose();
        File.Delete(_certificatePath);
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
}
