/*
 * Holds a scope built once from a scope builder so it can live in the server cache, and reports
 * the ids it depends on by asking that same builder. GetInstance is the only way to create one. It
 * first looks up every item type name the builder depends on and checks that the type exists and
 * is listed among the poly-source related ids of the ScopeCacheDependency item type. All failing
 * names are gathered into one ArgumentException before anything is built. GetItemTypeDependencies
 * names that same item type as the cache region.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Aras.IOME;
using Aras.Server.Core;
using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
	internal class CacheableScopeContainer : ICacheable
	{
		#region Private Constants

		private const string				ScopeMorphaeSource		= "ScopeCacheDependency";

		#endregion	// Private Constants

		#region Internal Properties

		internal Scope						Scope					{ get; }

		#endregion	// Internal Properties

		#region Private Properties

		private ScopeBuilderBase			ScopeBuilder			{ get; }

		#endregion	// Private Properties

		#region Construction

		private CacheableScopeContainer( ScopeBuilderBase scopeBuilder )
		{
			ScopeBuilder = scopeBuilder;
			// The scope is built eagerly here, so build cost and build errors arise inside
			// GetInstance rather than on first use.
			Scope = scopeBuilder.BuildScope();
		}

		#endregion // Construction

		#region Internal Methods
		
		internal static CacheItemTypeRegion GetItemTypeDependencies()
		{
			return new CacheItemTypeRegion( new[] { ScopeMorphaeSource } );
		}

		internal static ArrayList GetKey( ArrayList ids )
		{
			// A null id list becomes a new empty list, so callers always get a non-null key.
			return ids ?? new ArrayList();
		}

		#endregion // Internal Methods

		#region ICacheable Members

		public string[] GetGuidsItemDependsOn()
		{
			return ScopeBuilder.GetGuidsItemDependsOn();
		}

		#endregion // ICacheable Members
		
		#region Internal Static Methods

		internal static CacheableScopeContainer GetInstance( ScopeBuilderBase builder, ICacheItemType cache )
		{
			// checking item types for poly-source submission
			ItemTypeInfo morphaeSource = cache.GetItemType( CriteriaType.Name, ScopeMorphaeSource );
			List<string> wrongItemTypeNames = new List<string>();
			foreach( string name in builder.GetItemTypeNamesItemDependsOn() )
			{
				ItemTypeInfo itemTypeInfo = cache.GetItemType( CriteriaType.Name, name );
				// Names with no item type and types missing from the poly-source ids are both
				// reported, not just the first failure.
				if( ( itemTypeInfo == null ) ||
					( !morphaeSource.MorphaeRelatedIds.Contains( itemTypeInfo.Id ) ) )
				{
					wrongItemTypeNames.Add( name );
				}
			}

			if( wrongItemTypeNames.Any() )
			{
				throw new ArgumentException( string.Format( CultureInfo.InvariantCulture,
															"Item Types ('{0}') are not poly sources for {1}",
															string.Join( "', '", wrongItemTypeNames ),
															ScopeMorphaeSource ) );
			}

			return new CacheableScopeContainer( builder );
		}

		#endregion // Internal Static Methods
	}
}
