namespace Aras.ConversionFramework.Messages
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Serializable message within the framework
	/// </summary>
	[DataContract]
	public class MessageBase
	{
	}
}
