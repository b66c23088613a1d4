namespace Aras.ConversionFramework.Models
{
	using System;

	/// <summary>
	/// Represents item lock status
	/// </summary>
	[Flags]
	internal enum LockStatus
	{
		/// <summary>
		/// Item isn't locked.
		/// </summary>
		NotLocked = 0,

		/// <summary>
		///  Item is locked by the user.
		/// </summary>
		LockedByUser = 1,

		/// <summary>
		/// Item is locked by some other user
		/// </summary>
		LockedByOther = 2
	}
}
