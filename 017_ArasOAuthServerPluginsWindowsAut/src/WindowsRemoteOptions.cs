using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Aras.OAuth.Server.Plugins.WindowsAuthentication;

#nullable disable

/// <summary>
/// Configuration options for <see cref="WindowsRemoteHandler"/>
/// </summary>
internal class WindowsRemoteOptions : RemoteAuthenticationOptions
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WindowsRemoteOptions"/> class.
    /// </summary>
    public WindowsRemoteOptions()
    {
        // Also serves as the callback path unless one is set, so challenge redirects land on this
        // handler.
        AuthenticationPath = new PathString("/signin-windows");
        Events = new WindowsRemoteEvents();
        // Scopes the correlation cookie to the request path base so it is sent back on the return
        // path.
        var defaultCorrelationCookie = CorrelationCookie;
        CorrelationCookie = new RequestPathBaseCookieBuilder
        {
            Name = defaultCorrelationCookie.Name,
            HttpOnly = defaultCorrelationCookie.HttpOnly,
            IsEssential = defaultCorrelationCookie.IsEssential,
        };
    }

    /// <summary>
    /// Gets or sets the request path within the application's base path where the user-agent will be returned.
    /// The user agent is redirected to this path with a state query string before authentication with 
    /// Windows service. The <see cref="AuthenticationScheme"/> handler will participate when a  
    /// request is made for this path. The default is /signin-windows.
    /// </summary>
    internal PathString AuthenticationPath { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="WindowsRemoteEvents"/> used to handle authentication events.
    /// </summary>
    internal new WindowsRemoteEvents Events { get => (WindowsRemoteEvents)base.Events; set => base.Events = value; }

    /// <summary>
    /// Gets or sets the type used to secure data in the handler.
    /// </summary>
    internal ISecureDataFormat<AuthenticationProperties> StateDataFormat { get; set; }
}
