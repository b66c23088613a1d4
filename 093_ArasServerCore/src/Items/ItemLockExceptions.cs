namespace Aras.Server.Core
{
	/// <summary>The item is locked, so the operation cannot change it.</summary>
	public class ItemIsLockedException : InnovatorServerException
	{
		public ItemIsLockedException(string message) : base(message)
		{
		}

		public static ItemIsLockedException Create(Abstractions.Internal.IErrorLookup errorLookup, FailedItemDetails details)
		{
			return new ItemIsLockedException(errorLookup.Lookup("ItemIsLocked", details.ItemTypeName, details.Criteria));
		}
	}

	/// <summary>The item to be locked already holds a lock.</summary>
	public class ItemIsAlreadyLockedException : InnovatorServerException
	{
		public ItemIsAlreadyLockedException(string message) : base(message)
		{
		}
	}
}
