/*
 * Domain filter strings bound from plugin configuration and sent, XML-escaped, to the server
 * method.
 */
namespace Aras.OAuth.Server.Plugins.ExternalUserByServerMethodMapper
{
    internal class PluginOptions
    {
        public string AllowedDomainNames { get; set; }
        public string AllowedDomainUsers { get; set; }
        public string DeniedDomainUsers { get; set; }
    }
}
