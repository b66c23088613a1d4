/*
 * Resolves which SQL code generator handles a method call found in a mandatory access control
 * policy expression. The constructor builds one lookup table that maps a method definition, a name
 * plus an ordered list of parameter kinds, to a generator instance. Where a generator covers
 * several overloads, one instance is shared by several definitions. GetMethod turns an incoming
 * call into the same kind of definition by classifying each argument as a constant, a collection
 * attribute or a typed property, then looks it up. The lookup succeeds only when the name and
 * every parameter kind match a registered key under MethodDefinition equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.QueryBuilder;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal class MethodCodeGeneratorProvider : IMethodCodeGeneratorProvider
	{
		private readonly IXProperties _xProperties;
		private readonly ICachePermissions _cachePermissions;
		private readonly IErrorLookup _errorLookup;

		/// <summary>
		/// Keys compare by value through MethodDefinition.Equals and GetHashCode, so a definition
		/// rebuilt from a call finds the entry registered under a static definition. The table is
		/// filled once in the constructor and only read afterwards.
		/// </summary>
		private readonly Dictionary<MethodDefinition, IMethodCodeGenerator> _methods;

		public MethodCodeGeneratorProvider(
			ICacheItemType itemTypeCache,
			IXProperties xProperties,
			ICacheXProperties cacheXProperties,
			ICacheIdentity cacheIdentity,
			ICachePermissions cachePermissions,
			IErrorLookup errorLookup,
			InnovatorDatabase database,
			ItemAttributeSqlGenerator itemAttributeSqlGenerator,
			IQueryItemToItemTypeConverter queryItemToItemTypeConverter)
		{
			_cachePermissions = cachePermissions;
			_xProperties = xProperties;
			_errorLookup = errorLookup;

			// These four generators are created once each because the same instance is registered
			// below under several definitions, one for each accepted combination of argument
			// kinds.
			var stringContainsCodeGenerator = new StringContainsMethodCodeGenerator(
				queryItemToItemTypeConverter,
				xProperties,
				database);
			var collectionOverlapsCodeGenerator = new CollectionOverlapsMethodCodeGenerator(itemAttributeSqlGenerator, cachePermissions, queryItemToItemTypeConverter);
			var collectionContainsCodeGenerator = new CollectionContainsMethodCodeGenerator(cachePermissions, itemTypeCache, xProperties, itemAttributeSqlGenerator, database);
			var collectionIsEmptyCodeGenerator = new CollectionIsEmptyMethodCodeGenerator(cachePermissions, itemTypeCache, itemAttributeSqlGenerator);

			// Each key must be distinct: the collection initializer calls Dictionary.Add, so a
			// repeated definition would throw ArgumentException when the provider is constructed.
			_methods = new Dictionary<MethodDefinition, IMethodCodeGenerator>
			{
				{ CurrentItemHasUserVisibilityPolicyAccessCodeGenerator.Definition, new CurrentItemHasUserVisibilityPolicyAccessCodeGenerator() },
				{ CurrentUserIsMemberOfConstantCodeGenerator.Definition, new CurrentUserIsMemberOfConstantCodeGenerator(cacheIdentity, errorLookup) },
				{ CurrentUserIsMemberOfItemPropertyCodeGenerator.Definition, new CurrentUserIsMemberOfItemPropertyCodeGenerator(database, queryItemToItemTypeConverter, xProperties) },
				{ CurrentUserIsClassifiedByXClassMethodCodeGenerator.Definition, new CurrentUserIsClassifiedByXClassMethodCodeGenerator(itemTypeCache, cacheXProperties) },
				{ CurrentItemIsClassifiedByXClassMethodCodeGenerator.Definition, new CurrentItemIsClassifiedByXClassMethodCodeGenerator(itemTypeCache, cacheXProperties) },
				{ CurrentUserIsXPropertyDefinedMethodCodeGenerator.Definition, new CurrentUserIsXPropertyDefinedMethodCodeGenerator(itemTypeCache, _xProperties, database, errorLookup) },
				{ CurrentItemIsXPropertyDefinedMethodCodeGenerator.Definition, new CurrentItemIsXPropertyDefinedMethodCodeGenerator(_xProperties, database, errorLookup) },
				{ StringContainsMethodCodeGenerator.ConstantsDefinition, stringContainsCodeGenerator },
				{ StringContainsMethodCodeGenerator.PropertiesDefinition, stringContainsCodeGenerator },
				{ StringContainsMethodCodeGenerator.ConstantPropertyDefinition, stringContainsCodeGenerator },
				{ StringContainsMethodCodeGenerator.PropertyConstantDefinition, stringContainsCodeGenerator },
				{ CollectionOverlapsMethodCodeGenerator.StringCollectionDefinition, collectionOverlapsCodeGenerator },
				{ CollectionOverlapsMethodCodeGenerator.IntegerCollectionDefinition, collectionOverlapsCodeGenerator },
				{ CollectionOverlapsMethodCodeGenerator.BooleanCollectionDefinition, collectionOverlapsCodeGenerator },
				{ CollectionOverlapsMethodCodeGenerator.ItemCollectionDefinition, collectionOverlapsCodeGenerator },
				{ CollectionOverlapsMethodCodeGenerator.ListCollectionDefinition, collectionOverlapsCodeGenerator },
				{ CollectionContainsMethodCodeGenerator.StringCollectionConstant, collectionContainsCodeGenerator },
				{ CollectionContainsMethodCodeGenerator.IntegerCollectionConstant, collectionContainsCodeGenerator },
				{ CollectionContainsMethodCodeGenerator.ListCollectionConstant, collectionContainsCodeGenerator },
				{ CollectionContainsMethodCodeGenerator.BooleanCollectionConstant, collectionContainsCodeGenerator },
				{ CollectionContainsMethodCodeGenerator.ItemCollectionConstant, collectionContainsCodeGenerator },
				{ CollectionContainsMethodCodeGenerator.StringCollectionProperty, collectionContainsCodeGenerator },
				{ CollectionContainsMethodCodeGenerator.IntegerCollectionProperty, collectionContainsCodeGenerator },
				{ CollectionContainsMethodCodeGenerator.ListCollectionProperty, collectionContainsCodeGenerator },
				{ CollectionContainsMethodCodeGenerator.BooleanCollectionProperty, collectionContainsCodeGenerator },
				{ CollectionContainsMethodCodeGenerator.ItemCollectionProperty, collectionContainsCodeGenerator },
				{ CollectionIsEmptyMethodCodeGenerator.BooleanCollectionConstant, collectionIsEmptyCodeGenerator },
				{ CollectionIsEmptyMethodCodeGenerator.IntegerCollectionConstant, collectionIsEmptyCodeGenerator },
				{ CollectionIsEmptyMethodCodeGenerator.ItemCollectionConstant, collectionIsEmptyCodeGenerator },
				{ CollectionIsEmptyMethodCodeGenerator.ListCollectionConstant, collectionIsEmptyCodeGenerator },
				{ CollectionIsEmptyMethodCodeGenerator.StringCollection, collectionIsEmptyCodeGenerator },
				{ CurrentUserIsMemberOfMacdaCodeGenerator.Definition, new CurrentUserIsMemberOfMacdaCodeGenerator(queryItemToItemTypeConverter, cachePermissions, itemAttributeSqlGenerator, xProperties, _errorLookup) }
			};
		}

		public IMethodCodeGenerator GetMethod(MethodCallExpression methodCallExpression)
		{
			var methodDefinition = ExtractMethodDefinition(methodCallExpression);
			// When no entry matches, the error message carries the definition's text form, the
			// name followed by its parameter kinds in parentheses.
			if (!_methods.TryGetValue(methodDefinition, out var generator))
			{
				throw new InvalidOperationException(_errorLookup.Lookup("mp_MethodNotFound", methodDefinition.ToString()));
			}

			return generator;
		}

		/// <summary>
		/// Parameter kinds keep the call's argument order, so a constant-then-property call and a
		/// property-then-constant call produce different definitions and can map to different
		/// entries.
		/// </summary>
		private MethodDefinition ExtractMethodDefinition(MethodCallExpression methodCall)
		{
			return new MethodDefinition(
				methodCall.MethodName,
				methodCall.Parameters
					.Select(ExtractParameterType)
					.ToList());
		}

		/// <summary>
		/// Classifies one argument. Any Constant becomes the shared ConstantType instance. A
		/// Property whose name is a known item attribute becomes a CollectionType of that
		/// attribute's type, and any other Property becomes a PropertyType of its data type from
		/// the x-property lookup. Any other Value kind throws.
		/// </summary>
		private QueryValueType ExtractParameterType(Value value)
		{
			bool isCollection(Property property)
			{
				return _cachePermissions.GetItemAttributeByName(property.QueryItemProperty.Name) != null;
			};

			switch (value)
			{
				case Constant _:
					return ConstantType.Instance;

				// This arm must stay ahead of the plain Property arm: the switch takes the first
				// match, so reversing them would classify every collection attribute as an
				// ordinary property and its lookup would miss.
				case Property property when isCollection(property):
					return new CollectionType(_cachePermissions.GetItemAttributeByName(property.QueryItemProperty.Name).Type);

				case Property property:
					return new PropertyType(ConvertToPropertyInfo(property).DataType);
			}

			throw new InvalidOperationException("Unsupported parameter type");
		}

		/// <summary>
		/// Finds property metadata by the owning query item's item type id and the property name;
		/// the result's DataType becomes the PropertyType key.
		/// </summary>
		private PropertyInfo ConvertToPropertyInfo(Property property)
		{
			var itemTypeId = property.QueryItemProperty.QueryItem.ItemTypeId;
			var propertyName = property.QueryItemProperty.Name;

			return _xProperties.GetPropertyInfoForItemType(itemTypeId, propertyName);
		}
	}
}
