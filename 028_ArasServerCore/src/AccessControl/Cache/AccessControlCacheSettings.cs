/*
 * Holds the optional cache settings whose presence switches access-control caching on.
 */
namespace Aras.Server.Core.AccessControl.Cache
{
    internal class AccessControlCacheSettings
    {
        public CacheSettings? CacheSettings { get; set; }
    }
}
