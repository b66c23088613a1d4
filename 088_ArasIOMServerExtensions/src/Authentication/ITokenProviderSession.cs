using System.Threading;
using System.Threading.Tasks;

namespace Aras.IOM.ServerExtensions.Authentication
{
    /// <summary>
    /// A token provider that holds a session on the authorization server, opened and closed by
    /// these calls.
    /// </summary>
    internal interface ITokenProviderSession
    {
        Task LoginAsync(CancellationToken cancellationToken = default);

        Task LogoutAsync(CancellationToken cancellationToken = default);
    }
}
