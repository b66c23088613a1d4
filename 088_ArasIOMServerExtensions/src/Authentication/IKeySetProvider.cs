using System;
using System.Threading;
using System.Threading.Tasks;

namespace Aras.IOM.ServerExtensions.Authentication
{
    /// <summary>
    /// Gets the JSON key set that the OAuth server publishes at its jwks_uri.
    /// </summary>
    internal interface IKeySetProvider
    {
        Task<string> GetKeySetAsync(Uri jwksUri, CancellationToken cancellationToken = default);
    }
}
