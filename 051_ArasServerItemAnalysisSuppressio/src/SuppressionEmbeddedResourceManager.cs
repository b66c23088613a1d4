/*
 * Reads one named manifest resource of a given assembly into a string, opening and disposing a
 * fresh stream on each call.
 */
using System.IO;
using System.Reflection;

namespace Aras.Server.ItemAnalysis.Suppressions.Core
{
    internal class SuppressionEmbeddedResourceManager : ISuppressionContentManager
    {
        private readonly Assembly _assembly;
        private readonly string _resourceName;

        public SuppressionEmbeddedResourceManager(Assembly assembly, string resourceName)
        {
            _resourceName = resourceName;
            _assembly = assembly;
        }

        /// <summary>
        /// A missing resource falls back to Stream.Null, which yields an empty string instead of
        /// throwing.
        /// </summary>
        public string ReadSuppressionXmlContents()
        {
            using Stream stream = _assembly.GetManifestResourceStream(_resourceName) ?? Stream.Null;
            using var outputStreamReader = new StreamReader(stream);
            return outputStreamReader.ReadToEnd();
        }
    }
}
