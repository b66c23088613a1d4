/*
 * Options object with one flag, AuthenticateWithPasswordHash, true by default.
 */
namespace Aras.Server.Configuration
{
  internal class AuthenticationOptions
  {
    public bool AuthenticateWithPasswordHash { get; set; } = true;
  }
}
