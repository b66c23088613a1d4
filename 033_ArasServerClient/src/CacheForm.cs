/*
 * Finds a form's id by name through the shared cache, building a FormIdInfo from the database and
 * error lookup when the cache asks for one.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Client
{
    [CacheDependency(typeof(FormIdInfo))]
    internal class CacheForm : ICacheForm
    {
        public CacheForm(ICache cache, IDatabase database, IErrorLookup errorLookup)
        {
            _cache = cache;
            _database = database;
            _errorLookup = errorLookup;
        }

        /// <summary>
        /// An empty name returns null without touching the cache; each name has its own key, and a
        /// null cache entry also gives null.
        /// </summary>
        public string GetFormIdByName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            var cacheInfo = _cache.CacheDriver(
                FormIdInfo.GetKey(name),
                requiredFormNames => FormIdInfo.GetInstance(name, _database.InnDatabase, _errorLookup));
            return cacheInfo?.Id;
        }

        private readonly ICache _cache;
        private readonly IDatabase _database;
        private readonly IErrorLookup _errorLookup;
    }
}
