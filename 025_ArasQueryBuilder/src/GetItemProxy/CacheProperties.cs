/*
 * Decorates an ICacheProperties with a local list of aggregate properties. Lookups by id or name
 * check that list first, ignoring case, and fall back to the wrapped cache. GetPropertiesList
 * returns the wrapped list united with the aggregates, so aggregate properties appear next to real
 * ones without the shared cache being changed.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;

namespace Aras.QueryBuilder.GetItemProxy
{
	/// <summary>
	/// Resolves the AggregateProperty, if there is no aggregate property for the property id or prop name, it is deligated to the _baseCacheProperties
	/// </summary>
	internal class CacheProperties : ICacheProperties
	{
		private readonly ICacheProperties _baseCacheProperties;
		private readonly List<AggregateProperty> _aggregateProperty;

		internal CacheProperties(ICacheProperties baseCacheProperties)
		{
			_baseCacheProperties = baseCacheProperties;
			_aggregateProperty = new List<AggregateProperty>();
		}

		internal void Add(AggregateProperty aggregateProperty)
		{
			// Duplicates are not rejected; lookups return the first added match.
			_aggregateProperty.Add(aggregateProperty);
		}

		internal int AggregatePropertiesCount
		{
			get
			{
				return _aggregateProperty.Count;
			}
		}

		public PropertiesList GetPropertiesList(string sourceId)
		{
			// Union drops items that compare equal by default equality.
			return new PropertiesList(_baseCacheProperties.GetPropertiesList(sourceId).Union(_aggregateProperty).ToList());
		}

		public PropertyInfo GetPropertyInfoById(string sourceId, string propId)
		{
			// For a local match sourceId plays no part, so an aggregate is found for any item
			// type.
			var result = _aggregateProperty.FirstOrDefault(prop => string.Equals(prop.Id, propId, System.StringComparison.OrdinalIgnoreCase));

			if (result != null)
			{
				return result; // found
			}

			return _baseCacheProperties.GetPropertyInfoById(sourceId, propId);
		}

		public PropertyInfo GetPropertyInfo(string sourceId, string propName)
		{
			var result = _aggregateProperty.FirstOrDefault(prop => string.Equals(prop.Name, propName, System.StringComparison.OrdinalIgnoreCase));

			if (result != null)
			{
				return result; // found
			}

			return _baseCacheProperties.GetPropertyInfo(sourceId, propName);
		}

		public PropertyInfo GetPropertyInfo(string itemTypeId, string propertyName, string languageCode)
		{
            // languageCode and itemTypeId are used only when the lookup falls back to the wrapped
            // cache.
            var result = _aggregateProperty.FirstOrDefault(prop => string.Equals(prop.Name, propertyName, System.StringComparison.OrdinalIgnoreCase));

			if (result != null)
			{
				return result; // found
			}

			return _baseCacheProperties.GetPropertyInfo(itemTypeId, propertyName, languageCode);
		}
	}
}
