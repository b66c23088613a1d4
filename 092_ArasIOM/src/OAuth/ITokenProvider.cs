using System.Threading;
using System.Threading.Tasks;

namespace Aras.IOM.OAuth
{
    /// <summary>
    /// Issues the access token that a connection sends; each call may return a new token.
    /// </summary>
    public interface ITokenProvider
    {
        Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default);
    }
}
