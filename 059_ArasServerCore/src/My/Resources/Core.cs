/*
 * Holds message text constants for the core; this one is for a broker type check.
 */
namespace Aras.Server.Core.My.Resources
{
    /// <summary>The texts of the core's messages.</summary>
    internal static class Core
    {
        internal const string CacheManager_CheckCacheTrackObject_CacheInvalidationBroker_must_implement_HttpRuntimeCacheInvalidationBroker_abstract_class =
            "The cache invalidation broker must derive from CacheInvalidationBrokerBase.";
    }
}
