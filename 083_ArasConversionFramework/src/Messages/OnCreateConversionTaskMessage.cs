namespace Aras.ConversionFramework.Messages
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Message describes request to create conversion task
	/// </summary>
	/// <seealso cref="MessageBase" />
	[DataContract]
	public class OnCreateConversionTaskMessage : MessageBase
	{
		/// <summary>
		/// Gets or sets the conversion task unique identifier.
		/// </summary>
		/// <value>
		/// The conversion task unique identifier.
		/// </value>
		[DataMember]
		public string ConversionTaskId { get; set; }

		/// <summary>
		/// Gets or sets the conversion rule to be applied in order to create conversion task
		/// </summary>
		/// <value>
		/// The conversion rule name.
		/// </value>
		[DataMember]
		public string ConversionRuleName { get; set; }
	}
}
