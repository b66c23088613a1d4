using Aras.IOM;
using IdentityServer4.Services;
using Microsoft.Extensions.Caching.Memory;

namespace Aras.OAuth.Server
{
    /// <summary>
    /// Keeps server connections in the memory cache.
    /// </summary>
    internal class ServerConnectionCache : DefaultCache<IServerConnection>
    {
        public ServerConnectionCache(IMemoryCache cache) : base(cache)
        {
        }
    }
}
