/*
 * Creates scope solvers and turns scope items into read-only scopes through the injected resolver.
 * The CacheDependency attribute ties this service to the item type region that
 * CacheableScopeContainer reports. Solvers default to extended term forms turned off.
 */
using Aras.Server.Configurator.Abstractions.Internal;

using Aras.Server.Core;
using Aras.Server.Core.Configurator;
using Aras.IOM;

namespace Aras.Server.Configurator
{
	[CacheDependency( CacheSegmentType.Server, typeof( CacheableScopeContainer ), nameof( CacheableScopeContainer.GetItemTypeDependencies ) )]
	internal class ConfiguratorServicesInternal : IConfiguratorServices
	{
		private readonly IScopeResolverModule						_scopeResolver;

		public ConfiguratorServicesInternal( IScopeResolverModule scopeResolverModule )
		{
			_scopeResolver = scopeResolverModule ?? throw new System.ArgumentNullException( nameof( scopeResolverModule ) );
		}
		public IScopeSolver CreateSolver( Scope scope )
		{
			return CreateSolver( scope, false );
		}
		public IScopeSolver CreateSolver( Scope scope, bool supportExtendedTermForms )
		{
			return new ScopeSolver( scope, supportExtendedTermForms );
		}
		public IScopeSolver CreateSolver( ReadOnlyScope scope )
		{
			// A null read-only scope passes a null Scope to the solver instead of failing here.
			return CreateSolver( scope?.Scope, false );
		}
		public ReadOnlyScope GetScope( Item targetScopeItem )
		{
			// A null item is rejected before the resolver is called.
			CfgInternalMethodHelper.CheckNotNullAndThrowException( targetScopeItem, "'targetScopeItem' must be provided" );

			return new ReadOnlyScope( _scopeResolver.BuildScope( targetScopeItem ) );
		}
	}
}
