/*
 * Carries the host start-up inputs: the command-line arguments, the plugins configuration path and
 * the localization directory.
 */
using System.Collections.Generic;

namespace Aras.OAuth.Server
{
    public class HostBuilderContext
    {
        public IEnumerable<string> Args { get; set; }

        public string PluginsConfigPath { get; set; }

        public string LocalizationDirectory { get; set; }
    }
}
