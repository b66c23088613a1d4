namespace Aras.Server.Security
{
	/// <summary>
	/// Gives the permissions of the current lifetime scope; the download token broker takes it in and calls none of its members yet.
	/// </summary>
	public interface IPermissionsProvider
	{
	}
}
