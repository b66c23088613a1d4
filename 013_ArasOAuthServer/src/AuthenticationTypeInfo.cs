/*
 * Plain data pair of a display label and an authentication type value.
 */
namespace Aras.OAuth.Server
{
    public class AuthenticationTypeInfo
    {
        public string DisplayName { get; set; }
        public string AuthenticationType { get; set; }
    }
}
