using Aras.IOM.ServerExtensions.Authentication;

namespace Aras.Server.OAuth
{
	/// <summary>
	/// Creates request senders that call another server on behalf of a user of a database.
	/// </summary>
	internal interface IRequestSenderFactory
	{
		IRequestSender CreateImpersonateRequestSender(string userName, string databaseId, string token);
	}
}
