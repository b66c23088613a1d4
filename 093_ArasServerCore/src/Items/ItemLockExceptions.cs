namespace Aras.Server.Core
{
	/// <summary>The item is locked, so the operation cannot change it.</summary>
	public class ItemIsLockedException : InnovatorServerException
	{
		public ItemIsLockedException(string message) : base(message)
		{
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
