using System;

namespace Aras.OAuth.Server
{
    /// <summary>
    /// The appSettings of OAuthServer.config: the server's address, the account the server is
    /// called as, and the texts and images of the pages.
    /// </summary>
    internal class AppConfiguration
    {
        internal string AuthenticationAdmin { get; set; }

        /// <summary>
        /// The server's InnovatorServer.aspx; its DBList.aspx and Authenticate.aspx sit beside it.
        /// </summary>
        internal Uri InnovatorServerUrl { get; set; }

        internal Uri DbListUrl => new Uri(InnovatorServerUrl, "DBList.aspx");

        internal Uri AuthenticateUrl => new Uri(InnovatorServerUrl, "Authenticate.aspx");

        internal string ProductName { get; set; }

        internal string LocalAuthenticationDisplayName { get; set; }

        internal string LogoUrl { get; set; }

        internal string BackgroundImageUrl { get; set; }
    }
}
