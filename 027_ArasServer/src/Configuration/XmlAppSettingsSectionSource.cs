using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

namespace Aras.Server.Configuration
{
  /// <summary>
  /// Represents an app settings XML source.
  /// </summary>
  internal class XmlAppSettingsSectionSource : FileConfigurationSource
  {
    /// <summary>
    /// Builds the <see cref="IConfigurationProvider"/> for this source.
    /// </summary>
    /// <param name="builder">The <see cref="IConfigurationBuilder"/>.</param>
    /// <returns>An <see cref="XmlAppSettingsSectionConfigurationProvider"/></returns>
    public override IConfigurationProvider Build(IConfigurationBuilder builder)
    {
      // Falls back to the builder's file provider only when none was set on the source.
      FileProvider ??= builder.GetFileProvider();
      return new XmlAppSettingsSectionConfigurationProvider(this);
    }
  }
}
