using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	/// <summary>No item matches the type and criteria looked up; its fault code is 0, "no items found".</summary>
	public class ItemNotFoundException : InnovatorServerException
	{
		private ItemNotFoundException(string message, FailedItemDetails details) : base("0", message)
		{
			Details = details;
		}

		public ItemNotFoundException(string message = null) : base("0", message)
		{
		}

		public FailedItemDetails Details { get; }

		public static ItemNotFoundException Create(IErrorLookup errorLookup, FailedItemDetails details)
		{
			return new ItemNotFoundException(errorLookup.Lookup("ItemNotFound", details.ItemTypeName, details.Criteria), details);
		}
	}
}
