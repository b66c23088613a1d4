/*
 * Supplies version strings for display. BuildString comes from the given version, or 0.0 when null
 * is passed, and ExternalVersion comes from an assembly metadata attribute.
 */
using System.Linq;
using System.Reflection;

namespace Aras.OAuth.Server
{
    public class VersionInfo
    {
        public VersionInfo(System.Version version)
        {
            Version = version ?? new System.Version();
        }

        public System.Version Version { get; }

        public string ExternalVersion
        {
            get
            {
                return GetAssemblyMetadata("Aras.Innovator.Version.ExternalVersion", "Development");
            }
        }

        public string BuildString => Version.ToString();

        private static string GetAssemblyMetadata(string key, string defaultValue = null)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            var allMetadataAttributes = assembly.GetCustomAttributes<AssemblyMetadataAttribute>();
            // The key match ignores case, and a missing or empty value yields the default, which
            // is 'Development' for ExternalVersion.
            string attributeValue = allMetadataAttributes.FirstOrDefault(metadata => string.Equals(metadata.Key, key, System.StringComparison.OrdinalIgnoreCase))?.Value;

            if (!string.IsNullOrEmpty(attributeValue))
            {
                return attributeValue;
            }

            return defaultValue;
        }
    }
}
