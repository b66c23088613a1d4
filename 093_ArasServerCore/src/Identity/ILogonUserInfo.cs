namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// The user the current request is logged on as.
	/// </summary>
	public interface ILogonUserInfo
	{
		string ArasUserId { get; }

		string ArasUser { get; }

		string ArasUserPassword { get; }

		string ArasDataBaseName { get; }

		string ArasAuthenticationType { get; }

		/// <summary>The scopes of the API key the request came with, or null.</summary>
		string ArasApiKeyScope { get; }
	}
}
