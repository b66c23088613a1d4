namespace Aras.Server.Core
{
	/// <summary>
	/// An item's lock status as Item.getLockStatus gives it (1 and 2: locked by the user, by another).
	/// </summary>
	public enum LockStatus
	{
		Available = 0,
	}
}
