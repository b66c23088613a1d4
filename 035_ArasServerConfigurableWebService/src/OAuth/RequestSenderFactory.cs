using Aras.IOM.ServerExtensions;
using Aras.IOM.ServerExtensions.Authentication;

namespace Aras.Server.OAuth
{
	/// <summary>
	/// Sends requests as a user of a database: with the caller's token while it is accepted, then
	/// with a token that the OAuth server issues to this server for the user (impersonation).
	/// </summary>
	internal class RequestSenderFactory : IRequestSenderFactory
	{
		private readonly IAuthenticatorFactory _authenticatorFactory;

		public RequestSenderFactory(IAuthenticatorFactory authenticatorFactory)
		{
			_authenticatorFactory = authenticatorFactory;
		}

		public IRequestSender CreateImpersonateRequestSender(string userName, string databaseId, string token)
		{
			return new AuthenticatedRequestSender(_authenticatorFactory.CreateImpersonateAuthenticator(userName, databaseId, token));
		}
	}
}
