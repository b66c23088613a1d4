using System.Runtime.Caching;

namespace Aras.Server.MethodEvaluation
{
    /// <summary>
    /// The process-wide cache of method-config.xml and compiled methods. An entry leaves the cache
    /// when the file it was added with changes.
    /// </summary>
    internal static class MethodEvaluatorCacheHelper
    {
        private static readonly MemoryCache Cache = new MemoryCache("MethodEvaluator");

        public static T Get<T>(string key) where T : class => Cache.Get(key) as T;

        public static void Add(string key, object value, string dependencyFilePath)
        {
            var policy = new CacheItemPolicy();
            policy.ChangeMonitors.Add(new HostFileChangeMonitor(new[] { dependencyFilePath }));
            Cache.Set(key, value, policy);
        }
    }
}
