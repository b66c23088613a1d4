/*
 * Holds default user name and interval values for a processing cycle.
 */
namespace Aras.Server.Agent.Jobs.Infrastructure
{
	internal static class JobsProcessingCycleDefaults
	{
		internal const string User = "JobAgentUser";
		internal const int Interval = 5;
	}
}
