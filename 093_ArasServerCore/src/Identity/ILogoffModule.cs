namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>Signs the current user out: ends the session and gives up what it holds.</summary>
	public interface ILogoffModule
	{
		void Logoff();
	}
}
