/*
 * Builds one suppression content manager for every manifest resource embedded in the executing
 * assembly, so each embedded resource becomes a separate source of suppression text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Aras.Server.ItemAnalysis.Suppressions.Core
{
    internal class EmbeddedResourceContentManagerProvider: SuppressionContentManagerProvider
    {
        public override IEnumerable<ISuppressionContentManager> GetSuppressionManagers()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resources = assembly.GetManifestResourceNames();
            // Select is deferred, so managers are created anew on each enumeration, and no
            // resource name is filtered out.
            return resources.Select(n => new SuppressionEmbeddedResourceManager(assembly, n));
        }
    }
}
