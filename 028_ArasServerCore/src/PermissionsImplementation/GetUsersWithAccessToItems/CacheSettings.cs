using System;

namespace Aras.Server.Core
{
    /// <summary>
    /// Names the access-control cache entry and how long it lives unused.
    /// </summary>
    public class CacheSettings
    {
        public string CacheId { get; set; }

        public TimeSpan SlidingExpiration { get; set; }
    }
}
