/*
 * Data for the signed-out page. TriggerExternalSignout is derived and is true exactly when
 * ExternalAuthenticationType is not null.
 */
namespace Aras.OAuth.Server
{
    public class LoggedOutViewModel
    {
        public string PostLogoutRedirectUri { get; set; }
        public string ClientName { get; set; }
        public string SignOutIframeUrl { get; set; }
        public bool AutomaticRedirectAfterSignOut { get; set; }
        public string LogoutId { get; set; }
        public bool TriggerExternalSignout => ExternalAuthenticationType != null;
        public string ExternalAuthenticationType { get; set; }
    }
}
