namespace Aras.Server.Core
{
	/// <summary>A value the request gives is not in the form the operation takes.</summary>
	public class PropertyValueFormatException : InnovatorServerException
	{
		public PropertyValueFormatException(string message) : base(message)
		{
		}
	}
}
