using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Hosting;

namespace Backend.Tests.Support;

/// <summary>
/// The OAuth server (013) as its own Program builds it, with an OAuthServer.config written for the
/// test: the server it checks users at (InnovatorServerUrl), its signing certificate, and its
/// clients: the server (InnovatorServer) and the vault (VaultServer) impersonating users with their
/// certificates, object model applications (IOMApp, password grant) and the web client
/// (InnovatorClient, login page), or the web client's registrations given in its place. It runs on
/// ASP.NET Core's test server, or, given a URL, listens there, where the other programs reach it with
/// their own HTTP clients.
/// </summary>
public sealed class OAuthServerHost : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("oauth-server").FullName;
    private readonly IHost _host;

    private const string WebClientRegistry = @"<clientRegistry id=""InnovatorClient"">
        <allowedScopes><scope name=""openid"" /><scope name=""Innovator"" /></allowedScopes>
        <allowedGrantTypes><grantType name=""authorization_code"" /></allowedGrantTypes>
        <redirectUris><redirectUri value=""http://127.0.0.1/client/"" /></redirectUris>
      </clientRegistry>";

    public OAuthServerHost(string innovatorServerUrl, X509Certificate2 signingCertificate, string plugins = null, string url = null, X509Certificate2 vaultCertificate = null, string webClientRegistries = null)
    {
        File.WriteAllBytes(Path.Combine(_folder, "signing.pfx"), signingCertificate.Export(X509ContentType.Pfx));
        File.WriteAllBytes(Path.Combine(_folder, "vault.crt"), (vaultCertificate ?? signingCertificate).Export(X509ContentType.Cert));
        string configPath = Path.Combine(_folder, "OAuthServer.config");
        File.WriteAllText(configPath, $@"<configuration>
  <configSections><section name=""oauth"" type=""Aras.OAuth.Configuration.OAuthSection, Aras.OAuth.Configuration"" /></configSections>
  <appSettings>
    <add key=""InnovatorServerUrl"" value=""{innovatorServerUrl}"" />
    <add key=""LocalAuthenticationDisplayName"" value=""Password"" />
  </appSettings>
  <oauth serverId=""OAuthServer""><server>
    <clientRegistries>
      <clientRegistry id=""OAuthServer""><secrets><secret type=""JwtBearerAssertionServerSecret""><certificate filePath=""signing.pfx"" /></secret></secrets></clientRegistry>
      <clientRegistry id=""InnovatorServer"">
        <secrets><secret type=""JwtBearerAssertionServerSecret""><certificate filePath=""signing.pfx"" /></secret></secrets>
        <allowedScopes><scope name=""Innovator"" /></allowedScopes>
        <allowedGrantTypes><grantType name=""impersonate"" /></allowedGrantTypes>
      </clientRegistry>
      <!-- The agent service (032) with the signing certificate. -->
      <clientRegistry id=""AgentService"">
        <secrets><secret type=""JwtBearerAssertionServerSecret""><certificate filePath=""signing.pfx"" /></secret></secrets>
        <allowedScopes><scope name=""Innovator"" /></allowedScopes>
        <allowedGrantTypes><grantType name=""impersonate"" /></allowedGrantTypes>
      </clientRegistry>
      <clientRegistry id=""VaultServer"">
        <secrets><secret type=""JwtBearerAssertionServerSecret""><certificate filePath=""vault.crt"" /></secret></secrets>
        <allowedScopes><scope name=""Innovator"" /></allowedScopes>
        <allowedGrantTypes><grantType name=""impersonate"" /></allowedGrantTypes>
      </clientRegistry>
      <clientRegistry id=""IOMApp"">
        <allowedScopes><scope name=""Innovator"" /></allowedScopes>
        <allowedGrantTypes><grantType name=""password"" /></allowedGrantTypes>
      </clientRegistry>
      {webClientRegistries ?? WebClientRegistry}
    </clientRegistries>
    <scopes><scope name=""Innovator"" /></scopes>
    <tokenSigning><certificate filePath=""signing.pfx"" /></tokenSigning>
  </server></oauth>
</configuration>");
        string pluginsPath = Path.Combine(_folder, "OAuthServer.Plugins.json");
        File.WriteAllText(pluginsPath, plugins ?? "{}");

        _host = Aras.OAuth.Server.Program.CreateHostBuilder(
                new Aras.OAuth.Server.HostBuilderContext
                {
                    // The Kestrel endpoint goes over the one of the appsettings.json beside the tests (032's).
                    Args = new[] { "--Test:OAuthServerConfigPath=" + configPath, "--Kestrel:Endpoints:Http:Url=" + (url ?? "http://127.0.0.1:0") },
                    PluginsConfigPath = pluginsPath,
                    LocalizationDirectory = Path.Combine(AppContext.BaseDirectory, "i18n"),
                },
                reloadOnChange: false)
            .ConfigureWebHost(webHost => { if (url == null) webHost.UseTestServer(); })
            .Start();
    }

    public TestServer TestServer => _host.GetTestServer();

    public void Dispose()
    {
        _host.Dispose();
        Directory.Delete(_folder, true);
    }
}
