/*
 * Contract for building an authenticator from a user name, a database and a starting token.
 */
namespace Aras.IOM.ServerExtensions
{
    internal interface IAuthenticatorFactory
    {
        Authentication.IAuthenticator CreateImpersonateAuthenticator(
            string userName,
            string database,
            string initialToken
        );
    }
}
