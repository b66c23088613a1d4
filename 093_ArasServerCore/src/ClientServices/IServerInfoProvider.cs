namespace Aras.Server.Core
{
	/// <summary>Facts about the running server that the client shows.</summary>
	public interface IServerInfoProvider
	{
		ServerInfo GetServerInfo();
	}

	public sealed class ServerInfo
	{
		public string Version { get; set; }
	}
}
