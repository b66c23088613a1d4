/*
 * Holds the string names for item types, task event types, and task and handler statuses that the
 * conversion framework uses. The item type names are passed when items are created, as when a new
 * conversion task and its event handler relationships are built. The status strings spell the same
 * names as the members of the matching enums.
 */
namespace Aras.ConversionFramework
{
	/// <summary>
	/// Constants that used within conversion framework
	/// </summary>
	internal static class Constants
	{
		/// <summary>
		/// Item type given to newItem when a conversion task is created, and the same text that
		/// incoming event data is compared against.
		/// </summary>
		internal const string ConversionTask = "ConversionTask";
		internal const string ConversionRule = "ConversionRule";
		internal const string ConverterType = "ConverterType";
		internal const string ConversionRuleFileType = "ConversionRuleFileType";
		internal const string ConversionRuleEventHandler = "ConversionRuleEventHandler";
		internal const string ConversionRuleEventTemplate = "ConversionRuleEventTemplate";
		/// <summary>
		/// Item type of each event handler relationship added to a new task.
		/// </summary>
		internal const string ConversionTaskEventHandler = "ConversionTaskEventHandler";
		internal const string ConversionTaskDependency = "ConversionTaskDependency";
		internal const string ConversionTaskResult = "ConversionTaskResult";
	}

	/// <summary>
	/// The task event type.
	/// </summary>
	internal static class ConversionTaskEventTypeConstants
	{
		internal const string OnStartTaskProcessing = "OnStartTaskProcessing";
		internal const string OnBeforeConvert = "OnBeforeConvert";
		internal const string OnConvert = "OnConvert";
		internal const string OnAfterConvert = "OnAfterConvert";
	}

	/// <summary>
	/// The task status.
	/// </summary>
	internal static class ConversionTaskStatusConstants
	{
		/// <summary>
		/// Same names, in the same order, as the ConversionTaskStatusType members.
		/// </summary>
		internal const string NotStarted = "NotStarted";
		internal const string InProgress = "InProgress";
		internal const string Succeeded = "Succeeded";
		internal const string Failed = "Failed";
		internal const string Discarded = "Discarded";
	}

	/// <summary>
	/// The task event handler status.
	/// </summary>
	internal static class ConversionTaskHandlerStatusConstants
	{
		internal const string NotStarted = "NotStarted";
		internal const string InProgress = "InProgress";
		internal const string Succeeded = "Succeeded";
		internal const string Failed = "Failed";
	}
}
