/*
 * Scheme name and display name, bound from plugin configuration over these defaults.
 */
namespace Aras.OAuth.Server.Plugins.WindowsAuthentication;

internal class PluginOptions
{
    public string AuthenticationType { get; set; } = "WindowsRemote";
    public string DisplayName { get; set; } = "Windows";
}
