using Aras.Server.Core.Authentication;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// Checks a user's credentials against the database; throws when they are refused.
	/// </summary>
	public interface IAuthenticateInternal
	{
		void Authenticate(BaseAuthenticateInfo authenticateInfo, PerformAuthenticationOptions options);
	}
}
