namespace Aras.ConversionFramework.Models
{
	/// <summary>
	/// Event types that accur during task processing
	/// </summary>
	public enum ConversionTaskEventType
	{
		/// <summary>
		/// Implicit values 0 to 4 in declaration order; inserting a member shifts later values.
		/// </summary>
		OnStartTaskProcessing,

		OnBeforeConvert,

		OnConvert,

		OnAfterConvert,

		OnTaskDiscarding
	}
}
