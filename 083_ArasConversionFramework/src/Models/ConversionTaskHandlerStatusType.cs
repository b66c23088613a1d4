namespace Aras.ConversionFramework.Models
{
	/// <summary>
	/// The task event handler status.
	/// </summary>
	internal enum ConversionTaskHandlerStatusType
	{
		/// <summary>
		/// Implicit values 0 to 3 in declaration order; reordering changes stored numbers.
		/// </summary>
		NotStarted,
		InProgress,
		Succeeded,
		Failed
	}
}
