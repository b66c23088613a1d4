/*
 * Settings bound from the plugin's Options section, with defaults used when a value is absent.
 */
namespace Aras.Vault.Server.Plugins.SimpleFileUpload
{
  internal class PluginOptions
  {
    public string SfurEndpointName { get; set; } = "File";

    public string UserAllowedToRequestAccessToken { get; set; } = "vadmin";
  }
}
