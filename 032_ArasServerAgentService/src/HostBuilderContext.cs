/*
 * Carries the command-line arguments, the configuration and log file paths, and the service-mode
 * flag from Main into CreateHostBuilder as one object.
 */
namespace Aras.Server.Agent.Service
{
    internal class HostBuilderContext
    {
        public string[] Args { get; set; }
        public string AppSettingsConfigPath { get; set; }
        public string AgentServiceConfigPath { get; set; }
        public string ConversionConfigPath { get; set; }
        public string ReplicationConfigPath { get; set; }
        public string AgentServiceLogPath { get; set; }
        public bool IsService { get; set; }
    }
}
