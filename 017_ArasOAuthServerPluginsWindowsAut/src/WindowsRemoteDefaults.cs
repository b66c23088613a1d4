/*
 * Constants equal to defaults written literally elsewhere: scheme and display name in
 * PluginOptions, path in WindowsRemoteOptions, version in the state protector's purposes.
 */
namespace Aras.OAuth.Server.Plugins.WindowsAuthentication;

#pragma warning disable CA1707 // Identifiers should not contain underscores
internal static class WindowsRemoteDefaults
{
    internal const string Version = "v1";
    internal const string AuthenticationScheme = "WindowsRemote";
    internal const string DisplayName = "Windows";
    internal const string AuthenticationPath = "/signin-windows";
}
#pragma warning restore CA1707 // Identifiers should not contain underscores
