/*
 * Carries the arguments and file paths Program uses while building the host; plugin configuration
 * reloads on change by default.
 */
namespace Aras.Server
{
    internal class HostBuilderContext
    {
        internal string[] Args { get; set; }
        internal string InnovatorServerConfigPath { get; set; }
        internal string PluginsConfigPath { get; set; }
        internal bool ReloadPluginsConfigOnChange { get; set; } = true;
    }
}
