namespace Aras.Server.Core
{
	/// <summary>A value the request needs, such as a required property, is missing.</summary>
	public class MissingCriteriaException : InnovatorServerException
	{
		public MissingCriteriaException(string message, FailedItemDetails details) : base(message)
		{
			Details = details;
		}

		public FailedItemDetails Details { get; }
	}
}
