/*
 * Checks a MAC policy and returns its error strings. Each distinct condition goes to the condition
 * validator. Every condition that parses is then walked by a visitor that gathers the properties
 * and item attributes it reads from the CurrentItem alias. Each gathered property must exist, with
 * the same data type, on every item type the policy applies to. Each gathered item attribute must
 * have a definition on each of those item types. The two item-type checks each parse and walk the
 * conditions again, and both skip conditions that parse to null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.QueryBuilder;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal sealed class MacPolicyValidator
	{
		private readonly MacConditionValidator _conditionValidator;
		private readonly MacConditionParser _parser;
		private readonly ICacheProperties _cacheProperties;
		private readonly ICachePermissions _cachePermissions;
		private readonly Abstractions.Internal.IErrorLookup _errorLookup;
		private readonly IXProperties _xProperties;

		public MacPolicyValidator(
			MacConditionValidator conditionValidator,
			MacConditionParser parser,
			ICacheProperties cacheProperties,
			ICachePermissions cachePermissions,
			IXProperties xProperties,
			Abstractions.Internal.IErrorLookup errorLookup)
		{
			_conditionValidator = conditionValidator;
			_parser = parser;
			_cacheProperties = cacheProperties;
			_cachePermissions = cachePermissions;
			_errorLookup = errorLookup;
			_xProperties = xProperties;
		}

		public IReadOnlyCollection<string> Validate(MacPolicy policy)
		{
			// The three sequences are lazy, so nothing is validated until ToList below. Errors
			// keep this order: condition errors, then property errors, then item attribute errors.
			var errors = ValidateRules(policy)
				.Concat(AppliedToItemTypesContainAllPropertiesThatUsedInRules(policy))
				.Concat(AppliedToItemTypesIsDefinedOnAllItemAttributesThatUsedInRules(policy));

			return errors.ToList();
		}

		private IEnumerable<string> ValidateRules(MacPolicy policy)
		{
			// Distinct makes a condition that EnumerateConditions yields more than once validated
			// only once. The property checks below don't need this because the visitor collects
			// into sets.
			return policy.EnumerateConditions().Distinct().SelectMany(c => _conditionValidator.Validate(c));
		}

		private IEnumerable<string> AppliedToItemTypesContainAllPropertiesThatUsedInRules(MacPolicy policy)
		{
			var usedInRulesProperties = GetUsedValuesFromMacConditions(policy.EnumerateConditions()).ReferencedProperties;

			// Every used property is checked against every applied item type, so a property
			// missing from two item types gives two errors. An empty AppliedTo gives none.
			return policy.AppliedTo.SelectMany(
				itemType => ItemTypeShouldContainAllUsedProperties(itemType, usedInRulesProperties));
		}

		private IEnumerable<string> AppliedToItemTypesIsDefinedOnAllItemAttributesThatUsedInRules(MacPolicy policy)
		{
			var usedItemAttributes = GetUsedValuesFromMacConditions(policy.EnumerateConditions()).ReferencedItemAttributes;

			return policy.AppliedTo.SelectMany(
				itemType => ItemTypeShouldBeDefinedOnItemAttribute(itemType, usedItemAttributes));
		}

		private CollectCurrentItemPropertiesVisitor GetUsedValuesFromMacConditions(IEnumerable<MacCondition> macConditions)
		{
			// The parser's error output is discarded, and a condition that parses to null adds
			// nothing to the collected sets.
			var notNullExpressions = macConditions
				.Select(ParseCondition)
				.Where(e => e != null);
			var visitor = new CollectCurrentItemPropertiesVisitor(_xProperties, _cachePermissions);

			foreach (var expression in notNullExpressions)
			{
				expression.Accept(visitor);
			}

			return visitor;
		}

		private Expression ParseCondition(MacCondition condition)
		{
			return _parser.Parse(condition, out _);
		}

		private IEnumerable<string> ItemTypeShouldContainAllUsedProperties(
			ItemTypeInfo itemType,
			IEnumerable<PropertyInfo> usedProperties)
		{
			return usedProperties
				.Where(usedProperty =>
				{
					// Which list is searched depends on the used name: x-property names are looked
					// up among the x-properties allowed for this item type, and other names among
					// its regular properties.
					var allItemTypeProperty = XProperties.IsXPropertyName(usedProperty.Name)
						? _xProperties.GetAllowedXProperties(itemType.Id, false)
						: _cacheProperties.GetPropertiesList(itemType.Id);
					// Names match ignoring case and the first match wins. The result is that
					// match's DataType, or null when no property has the name.
					var firstMatchingProperty = allItemTypeProperty
						.FirstOrDefault(p => string.Equals(p.Name, usedProperty.Name, StringComparison.OrdinalIgnoreCase))?.DataType;

					// An error is produced both when the property is absent and when a property of
					// that name exists with a different data type.
					return firstMatchingProperty != usedProperty.DataType;
				})
				.Select(p => string.Format(
					CultureInfo.InvariantCulture,
					_errorLookup.Lookup("mp_ItemTypeShouldContainUsedProperty"),
					itemType.Name,
					p.Label))
				.ToList();
		}

		private IEnumerable<string> ItemTypeShouldBeDefinedOnItemAttribute(
			ItemTypeInfo itemType,
			IEnumerable<ItemAttributeInfo> itemAttributes)
		{
			// An attribute passes only if one of its definitions names this item type's id. An
			// attribute with no definitions fails for every item type.
			return itemAttributes
				.Where(a => !a.AttributeDefinitions
					.Select(d => d.DefinedOnItemTypeId)
					.Contains(itemType.Id))
				.Select(a => _errorLookup.Lookup("mp_ItemTypeShouldBeDefinedOnItemAttribute", itemType.GetLabelForDisplay(), a.Name))
				.ToList();
		}

		private class CollectCurrentItemPropertiesVisitor : ExpressionVisitorEmpty
		{
			private readonly HashSet<PropertyInfo> _referencedProperties;
			private readonly HashSet<ItemAttributeInfo> _referencedItemAttributes;
			private readonly HashSet<string> _itemAttributeNames;
			private readonly IXProperties _xProperties;
			private readonly ICachePermissions _cachePermissions;

			public IReadOnlyCollection<PropertyInfo> ReferencedProperties => _referencedProperties.ToList();

			public IReadOnlyCollection<ItemAttributeInfo> ReferencedItemAttributes => _referencedItemAttributes.ToList();

			public CollectCurrentItemPropertiesVisitor(IXProperties xProperties, ICachePermissions cachePermissions)
			{
				// Properties are deduplicated by id, so a property referenced in several
				// conditions is checked once per item type.
				_referencedProperties = new HashSet<PropertyInfo>(PropertyInfo.IdComparer);
				_referencedItemAttributes = new HashSet<ItemAttributeInfo>();
				// Item attribute names are read once, when the visitor is built, and compared
				// ignoring case. This set decides whether a CurrentItem name counts as an item
				// attribute or as a property.
				_itemAttributeNames = new HashSet<string>(
					cachePermissions.GetItemAttributes().Select(a => a.Name),
					StringComparer.OrdinalIgnoreCase);
				_xProperties = xProperties;
				_cachePermissions = cachePermissions;
			}

			public override void Visit(Property value)
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if (string.Equals(value.QueryItemProperty.QueryItem.Alias, "CurrentItem", StringComparison.Ordinal))
				{
					// A name that matches an item attribute is never treated as a property, even
					// if the item type also has a property of that name.
					if (_itemAttributeNames.Contains(value.QueryItemProperty.Name))
					{
						var itemAttribute = _cachePermissions.GetItemAttributeByName(value.QueryItemProperty.Name);
						_referencedItemAttributes.Add(itemAttribute);
					}
					else
					{
						var property = ConvertToPropertyInfo(value);
						_referencedProperties.Add(property);
					}
				}
			}

			public override void Visit(QueryBuilder.DataModel.Any value)
			{
				// Any and All add the attribute named by PropertyName whatever the alias, without
				// consulting the name set used for properties.
				var itemAttribute = _cachePermissions.GetItemAttributeByName(value.PropertyName);
				_referencedItemAttributes.Add(itemAttribute);
			}

			public override void Visit(QueryBuilder.DataModel.All value)
			{
				var itemAttribute = _cachePermissions.GetItemAttributeByName(value.PropertyName);
				_referencedItemAttributes.Add(itemAttribute);
			}

			private PropertyInfo ConvertToPropertyInfo(Property property)
			{
				// expects to be called in context of CurrentItem table
				var itemId = property.QueryItemProperty.QueryItem.ItemTypeId;
				var name = property.QueryItemProperty.Name;

				return _xProperties.GetPropertyInfoForItemType(itemId, name);
			}
		}
	}
}
