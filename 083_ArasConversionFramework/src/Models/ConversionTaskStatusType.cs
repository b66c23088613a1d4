namespace Aras.ConversionFramework.Models
{
	/// <summary>
	/// The task status.
	/// </summary>
	internal enum ConversionTaskStatusType
	{
		/// <summary>
		/// Implicit values 0 to 4 in declaration order; reordering changes stored numbers.
		/// </summary>
		NotStarted,
		InProgress,
		Succeeded,
		Failed,
		Discarded
	}
}
