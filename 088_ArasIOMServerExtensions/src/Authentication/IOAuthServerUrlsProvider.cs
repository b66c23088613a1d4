using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Aras.IOM.ServerExtensions.Authentication
{
    /// <summary>
    /// Asks the product server where its OAuth servers are.
    /// </summary>
    internal interface IOAuthServerUrlsProvider
    {
        Task<IEnumerable<Uri>> GetOAuthServerUrlsAsync(CancellationToken cancellationToken = default);
    }
}
