using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Aras.HealthChecks;
using Aras.Net;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Configuration;

namespace Aras.Client.pages
{
    public class InitialSetupHeaderModel : PageModel
    {
        /// <summary>
        /// The relative path resolves against the current working directory, so a missing file
        /// makes construction throw.
        /// </summary>
        public string Copyright { get; } = System.IO.File.ReadAllText("scripts/include/copyright.inc");
        public string MSBuildNumber { get; } = System.IO.File.ReadAllText("scripts/include/MSBuildNumber.inc");
        public string ExternalVersion { get; } = GetAssemblyMetadata("Aras.Innovator.Version.ExternalVersion", "Development");

        public InitialSetupHeaderModel(string requestUri)
        {
            // An empty URL is rejected as well and is also thrown as ArgumentNullException.
            if (string.IsNullOrEmpty(requestUri))
            {
                throw new ArgumentNullException(nameof(requestUri));
            }

            UtilsModel = new UtilsModel(requestUri);
        }

        public UtilsModel UtilsModel { get; }

        /// <summary>
        /// Matches keys case-insensitively and takes the first match. A missing or empty value
        /// gives the default, so absent ExternalVersion metadata yields "Development".
        /// </summary>
        private static string GetAssemblyMetadata(string key, string defaultValue = null)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            var metadataValue = assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(metadata => string.Equals(metadata.Key, key, StringComparison.OrdinalIgnoreCase))
                ?.Value;
            if (!string.IsNullOrEmpty(metadataValue))
            {
                return metadataValue;
            }

            return defaultValue;
        }
    }
}
