namespace Aras.ConversionFramework.Models
{
	/// <summary>
	/// Represents conversion queue event type
	/// </summary>
	internal enum ConversionRuleEventType
	{
		/// <summary>
		/// Occurs on task creating.
		/// </summary>
		OnTaskCreating,

		/// <summary>
		/// Occurs on task created.
		/// </summary>
		OnTaskAfterCreate,
	}
}
