/*
 * Fills in options still unset after all other configuration has run, once for each named scheme.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;

namespace Aras.OAuth.Server.Plugins.WindowsAuthentication;

/// <summary>
/// Used to set up defaults for all <see cref="WindowsRemoteOptions"/>.
/// </summary>
internal class WindowsRemotePostConfigureOptions(IDataProtectionProvider dataProtectionProvider) : IPostConfigureOptions<WindowsRemoteOptions>
{
    private readonly IDataProtectionProvider _dataProtectionProvider = dataProtectionProvider;

    public void PostConfigure(string name, WindowsRemoteOptions options)
    {
        // Falls back to AuthenticationPath (default /signin-windows), so the handler treats
        // requests there as its callback.
        options.CallbackPath = options.CallbackPath.HasValue ? options.CallbackPath : options.AuthenticationPath;
        options.DataProtectionProvider ??= _dataProtectionProvider;
        if (options.StateDataFormat == null)
        {
            // Purposes join handler type, scheme name and version, so one scheme's state cannot be
            // unprotected by another.
            var dataProtector = options.DataProtectionProvider.CreateProtector(
                typeof(WindowsRemoteHandler).FullName!, name, "v1");
            options.StateDataFormat = new PropertiesDataFormat(dataProtector);
        }
    }
}
