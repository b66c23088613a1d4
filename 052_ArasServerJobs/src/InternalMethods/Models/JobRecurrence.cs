/*
 * Holds the text names of the five recurrence kinds; the two monthly values contain a comma and
 * spaces.
 */
namespace Aras.Server.Jobs.InternalMethods.Models;

internal static class JobRecurrence
{
	public const string Once = "Once";
	public const string Daily = "Daily";
	public const string Weekly = "Weekly";
	public const string MonthlyNumberedDay = "Monthly, Numbered Day";
	public const string MonthlyRelativeDay = "Monthly, Relative Day";
}
