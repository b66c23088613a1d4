namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// The server host: its settings and the files under its root folder.
	/// </summary>
	public interface IServerEnvironment
	{
		IInnovatorServerConfig ServerConfig { get; }

		/// <summary>The full path of a path relative to the server's root folder.</summary>
		string ServerMapPath(string path);

		/// <summary>The folder the server writes its temporary files to.</summary>
		string GetTempFolderPath();

		/// <summary>The server's own URL as this machine reaches it, which services of the server call back on.</summary>
		System.Uri LoopbackUrl { get; }

		/// <summary>The URL pattern with its placeholders filled for this server.</summary>
		string TransformUrl(string urlPattern);
	}
}
