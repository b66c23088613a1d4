/*
 * Builds per-action path lists from the children of the configuration section
 * staticContent:staticPath. Each child supplies an "action" key and a "path" key, and the path is
 * appended to the list for its parsed action.
 */
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;

namespace Aras.Client
{
    internal class StaticFilesAccessConfiguration : IStaticFilesAccessConfiguration
    {
        /// <summary>
        /// The dictionary is created with only a Deny entry, holding an empty list.
        /// </summary>
        public IDictionary<StaticFileAccessAction, IList<string>> StaticPathAccessList { get; } = new Dictionary<StaticFileAccessAction, IList<string>>
        {
            {StaticFileAccessAction.Deny, new List<string>()},
        };

        internal StaticFilesAccessConfiguration(IConfiguration configuration)
        {
            var staticPathSection = configuration.GetSection("staticContent:staticPath");
            var staticPaths = staticPathSection.GetChildren();

            foreach (var staticPath in staticPaths)
            {
                var actionName = staticPath.GetValue<string>("action");
                var path = staticPath.GetValue<string>("path");
                // The action name is parsed case-insensitively. Entries whose action does not
                // parse are skipped without error. Paths keep their configuration order, and a
                // child with no "path" key adds null.
                if (System.Enum.TryParse(actionName, true, out StaticFileAccessAction action))
                {
                    StaticPathAccessList[action].Add(path);
                }
            }

        }
    }
}
