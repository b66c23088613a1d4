using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Hosting;

namespace Backend.Tests.Support;

/// <summary>
/// The vault server's (077) settings for a test: the server it works for, its folder, its vault
/// user, the OAuth server's certificate it checks tokens with and its own client certificate.
/// </summary>
public static class VaultServerSettings
{
    public static Dictionary<string, string> Create(string innovatorServerUrl, string localPath, string tokenCertificatePath, string clientCertificatePath) => new()
    {
        ["InnovatorServerUrl"] = innovatorServerUrl,
        ["LocalPath"] = localPath,
        ["VaultLoginName"] = "vadmin",
        ["VaultServerName"] = "Default",
        ["TokenValidation:IssuerUri"] = "OAuthServer",
        ["TokenValidation:Cache:Enabled"] = "false",
        ["TokenValidation:Certificate:SourceType"] = "File",
        ["TokenValidation:Certificate:FilePath"] = tokenCertificatePath,
        ["OAuthClient:ClientId"] = "VaultServer",
        ["OAuthClient:Secret:Certificate:SourceType"] = "File",
        ["OAuthClient:Secret:Certificate:FilePath"] = clientCertificatePath,
    };

    /// <summary>
    /// The vault server as its Program builds it with these settings and its shipped plug-ins, on ASP.NET Core's test
    /// server, or, given a URL, listening there (over the Kestrel endpoint of the appsettings.json beside the tests).
    /// </summary>
    public static IHost Start(Dictionary<string, string> settings, string url = null)
    {
        File.WriteAllText("vault.config", "<configuration><configSections><section name='mimeTypeModule' type='Aras.Vault.Core.MimeTypeModuleConfigurationSection, Aras.Vault.Server'/></configSections><mimeTypeModule><mimeTypes/></mimeTypeModule></configuration>");
        if (url != null)
        {
            settings["Kestrel:Endpoints:Http:Url"] = url;
        }
        return Aras.Vault.Server.Program.CreateHostBuilder(settings.Select(setting => "--" + setting.Key + "=" + setting.Value).ToArray())
            .ConfigureWebHost(web => { if (url == null) web.UseTestServer(o => o.AllowSynchronousIO = true); })
            .Start();
    }
}
