/*
 * Settings bound from plugin configuration: the identity authentication type to accept, plus regex
 * patterns that limit domains and users.
 */
namespace Aras.OAuth.Server.Plugins.WindowsUserByNameClaimMapper;

internal class PluginOptions
{
    public string AuthenticationType { get; set; } = "WindowsRemote";

    public string AllowedDomainNames { get; set; }

    public string AllowedDomainUsers { get; set; }

    public string DeniedDomainUsers { get; set; }
}
