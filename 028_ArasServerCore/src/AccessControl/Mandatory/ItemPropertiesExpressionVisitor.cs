/*
 * Walks a policy expression and collects what the policy reads from one entity, either the current
 * item or the current user. It gathers plain properties with their .NET types, x-properties, item
 * attributes with generated SQL, classification and x-property-defined calls, and user visibility
 * SQL. Most visits first decide which entity a node refers to and skip nodes for the other entity,
 * so a separate visitor is needed for each entity. Results accumulate in one container.
 */
using System;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;
using static System.FormattableString;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal class ItemPropertiesExpressionVisitor : ExpressionVisitorEmpty
	{
		/// <summary>
		/// Filled across all visits; GetProperties returns this same instance rather than a
		/// snapshot.
		/// </summary>
		private readonly MacPropertiesContainer _propertiesContainer;
		private readonly IXProperties _xProperties;
		private readonly ICachePermissions _cachePermissions;
		private readonly IUserIdItemIdItemAttributeSqlGenerator _itemAttributeSqlGenerator;
		private readonly ItemTypeInfo _itemTypeInfo;
		private readonly CurrentEntityType _currentEntityType;

		internal ItemPropertiesExpressionVisitor(IXProperties xProperties,
			ICachePermissions cachePermissions,
			IUserIdItemIdItemAttributeSqlGenerator itemAttributeSqlGenerator,
			ItemTypeInfo itemTypeInfo,
			CurrentEntityType currentEntityType)
		{
			_propertiesContainer = new MacPropertiesContainer();
			_xProperties = xProperties;
			_cachePermissions = cachePermissions;
			_itemTypeInfo = itemTypeInfo;
			_itemAttributeSqlGenerator = itemAttributeSqlGenerator;
			_currentEntityType = currentEntityType;
		}

		public MacPropertiesContainer GetProperties()
		{
			return _propertiesContainer;
		}

		public override void Visit(Property property)
		{
			var name = property.QueryItemProperty.Name;
			// The entity is decided by the alias of the query item that owns the property.
			var entityType = CurrentEntityTypeGetter.GetEntityType(property.QueryItemProperty.QueryItem.Alias);
			if (_currentEntityType != entityType)
			{
				return;
			}

			// A name that matches an item attribute is treated as an attribute and never reaches
			// the property lookup.
			if (IsItemAttribute(property, out var itemAttribute))
			{
				AddAttribute(itemAttribute, entityType);
				return;
			}

			var itemTypeId = property.QueryItemProperty.QueryItem.ItemTypeId;
			var propertyInfo = _xProperties.GetPropertyInfoForItemType(itemTypeId, name);
			var xPropertyInfo = propertyInfo as AllowedXProperty;
			if (xPropertyInfo != null)
			{
				_propertiesContainer.XProperties.Add(xPropertyInfo);
				return;
			}

			// An ordinary property is recorded with the .NET type derived from its data type and
			// required flag.
			var netType = NetTypeConverter.GetNetType(propertyInfo.DataType, propertyInfo.IsRequired);
			_propertiesContainer.Properties.TryAdd(name, netType);
		}

		public override void Visit(Any value)
		{
			VisitAggregationWithPropertyName(value, value.PropertyName);
		}

		public override void Visit(All value)
		{
			VisitAggregationWithPropertyName(value, value.PropertyName);
		}

		private void VisitAggregationWithPropertyName(Aggregate value, string propertyName)
		{
			// An aggregate with a non-empty reference path belongs to the current user; a null or
			// empty path belongs to the current item.
			var entityType = value.RefIdPath?.Count > 0 ? CurrentEntityType.CurrentUser : CurrentEntityType.CurrentItem;
			if (_currentEntityType != entityType)
			{
				return;
			}

			AddAttribute(propertyName, entityType);
		}

		public override void Visit(MethodCallExpression expression)
		{
			var methodName = (string)expression.MethodName;
			switch (methodName)
			{
				case IdentifierNames.CurrentItemIsClassifiedByXClass:
				case IdentifierNames.CurrentUserIsClassifiedByXClass:
					if (_currentEntityType != GetEntityType(expression))
					{
						break;
					}

					_propertiesContainer.IsClassifiedByXClassConditions.Add(expression);
					break;
				case IdentifierNames.CurrentItemIsXPropertyDefined:
				case IdentifierNames.CurrentUserIsXPropertyDefined:
					if (_currentEntityType != GetEntityType(expression))
					{
						break;
					}

					_propertiesContainer.IsXPropertyDefinedConditions.Add(expression);
					break;
				default:
					// Other calls are ignored unless they are the user visibility check. That
					// check stores SQL generated from the item type name, whichever entity this
					// visitor serves.
					if (CurrentItemHasUserVisibilityPolicyAccessCodeGenerator.Definition.Identifier.Equals((MultiPartIdentifier)methodName))
					{
						_propertiesContainer.UserVisibilityPolicySql = UserVisibilityRuleSqlGenerator.Generate(_itemTypeInfo.Name);
					}
					break;
			}
		}

		private void AddAttribute(string propertyName, CurrentEntityType targetEntityType)
		{
			// An unknown attribute name in an aggregate throws, whereas Visit(Property) falls back
			// to a property lookup for unknown names.
			var itemAttribute = _cachePermissions.GetItemAttributeByName(propertyName);
			if (itemAttribute == null)
			{
				throw new InvalidOperationException(Invariant($"Item Attribute with name {propertyName} is not found"));
			}

			AddAttribute(itemAttribute, targetEntityType);
		}

		private void AddAttribute(ItemAttributeInfo itemAttribute, CurrentEntityType targetEntityType)
		{
			// The SQL is generated against the visitor's item type for the target entity, and the
			// attribute's definition on that item type supplies the property name.
			var innerAttributeInfo = new MacDerivedAttributeInfo(
				itemAttribute.FindItemAttributeDefinition(_itemTypeInfo).PropertyName,
				_itemAttributeSqlGenerator.Generate(itemAttribute, _itemTypeInfo, targetEntityType),
				NetTypeConverter.GetNetType(itemAttribute.Type, false));
			_propertiesContainer.Attributes.TryAdd(itemAttribute.Name, innerAttributeInfo);
		}

		private static CurrentEntityType GetEntityType(MethodCallExpression expression)
		{
			switch ((string)expression.MethodName)
			{
				case IdentifierNames.CurrentItemIsClassifiedByXClass:
				case IdentifierNames.CurrentItemIsXPropertyDefined:
					return CurrentEntityType.CurrentItem;

				case IdentifierNames.CurrentUserIsClassifiedByXClass:
				case IdentifierNames.CurrentUserIsXPropertyDefined:
					return CurrentEntityType.CurrentUser;

				default:
					// Only the four classification and x-property-defined names map to an entity;
					// any other name throws.
					throw new InvalidOperationException(Invariant($"Unknown expression: \"{expression.MethodName}\""));
			}
		}

		private bool IsItemAttribute(Property property, out ItemAttributeInfo itemAttribute)
		{
			itemAttribute = _cachePermissions.GetItemAttributeByName(property.QueryItemProperty.Name);
			return itemAttribute != null;
		}
	}
}
