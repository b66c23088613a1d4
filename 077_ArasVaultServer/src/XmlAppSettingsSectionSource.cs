/*
 * Configuration source whose Build fills in the builder's file provider when none was set, then
 * creates the appSettings-section provider with its default section path.
 */
using Microsoft.Extensions.Configuration;

namespace Aras.Vault.Server
{
    internal class XmlAppSettingsSectionSource : FileConfigurationSource
    {
        public override IConfigurationProvider
            Build(IConfigurationBuilder builder)
        {
            FileProvider = FileProvider ?? builder.GetFileProvider();
            return new XmlAppSettingsSectionConfigurationProvider(this);
        }
    }
}
