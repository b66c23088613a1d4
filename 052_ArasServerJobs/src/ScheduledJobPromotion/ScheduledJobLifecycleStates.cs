/*
 * Holds the names of the three lifecycle states a scheduled job can be in.
 */
namespace Aras.Server.Jobs.ScheduledJobPromotion;

internal static class ScheduledJobLifecycleStates
{
	public const string Inactive = "Inactive";
	public const string Activated = "Activated";
	public const string Deactivated = "Deactivated";
}
