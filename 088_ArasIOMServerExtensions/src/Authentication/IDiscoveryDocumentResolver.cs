using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Aras.IOM.OAuth;

namespace Aras.IOM.ServerExtensions.Authentication
{
    /// <summary>
    /// Gets the discovery document from the first of the OAuth server URLs that gives one.
    /// </summary>
    internal interface IDiscoveryDocumentResolver
    {
        Task<DiscoveryDocument> ResolveDiscoveryDocumentAsync(IEnumerable<Uri> oauthServerUrls, CancellationToken cancellationToken = default);
    }
}
