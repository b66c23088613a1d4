namespace Aras.IOME
{
	/// <summary>
	/// Whether a server method's execution right is checked for the current user: Default checks it,
	/// None skips it for the method and every method it calls.
	/// </summary>
	public enum CheckPermissionsMode
	{
		Default = 0,
		None,
	}
}
