/*
 * Public contract for building a token provider from a token endpoint, a user name and a database.
 */
using Aras.IOM.OAuth;

namespace Aras.IOM.ServerExtensions
{
    public interface ITokenProviderFactory
    {
        ITokenProvider CreateImpersonateTokenProvider(
            string tokenEndpoint,
            string userName,
            string database
        );
    }
}
