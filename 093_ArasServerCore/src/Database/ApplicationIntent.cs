namespace Aras.Server.Core
{
	/// <summary>
	/// The workload a connection declares to the server. None leaves the configured intent.
	/// </summary>
	public enum ApplicationIntent
	{
		None,
		ReadWrite,
		ReadOnly,
	}
}
