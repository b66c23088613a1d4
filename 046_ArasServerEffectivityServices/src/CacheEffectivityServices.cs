/*
 * Resolves an effectivity scope's builder method id: the scope id yields a cache key, and the
 * cache is given a factory that loads the scope info from the database.
 */
namespace Aras.Server.EffectivityServices
{
	using Aras.Server.Core;

	[CacheDependency(CacheSegmentType.StructureIndependentFromUser, typeof(EffectivityServicesScopeInfo), nameof(EffectivityServicesScopeInfo.GetItemTypeDependencies))]
	internal class CacheEffectivityServices : ICacheEffectivityServices
	{
		private readonly ICache _cache;
		private readonly IDatabase _database;

		public CacheEffectivityServices(ICache cache, IDatabase database)
		{
			_cache = cache;
			_database = database;
		}

		/// <summary>
		/// Yields null when the cache call returns no scope info.
		/// </summary>
		public string? GetEffsScopeBuilderMethodIdByScopeId(string effsScopeId) =>
			_cache.CacheDriver(
				EffectivityServicesScopeInfo.GetKey(effsScopeId),
				_ => EffectivityServicesScopeInfo.GetInstance(effsScopeId, _database.InnDatabase))?.BuilderMethodId;
	}
}
