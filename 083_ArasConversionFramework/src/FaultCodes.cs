/*
 * Fault codes for an agent service version mismatch and for failed authentication.
 */
namespace Aras.ConversionFramework
{
	public static class FaultCodes
	{
		public const string AgentServiceVersionMismatch = "VersionMismatch";
		public const string AgentServiceAuthenticationFailed = "AuthenticationFailed";
	}
}
