using System.Collections.Generic;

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
}
