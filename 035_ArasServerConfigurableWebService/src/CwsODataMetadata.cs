/*
 * Answers OData metadata questions from a SchemaDefinition: property, relationship and type names
 * for an item type, property kinds, and method parameter info. Lookups by item type name go
 * through GetTypesByOriginName, so several schema types over the same item type are merged into
 * one answer. Lookups by id and versionability read the item type cache, so they need the cache
 * passed to the constructor. Relationship display names need the first segment name to be a key in
 * Types. The classes after it form the schema model these lookups read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.OData;

namespace Aras.Server.ConfigurableWebServices
{
	internal class CwsODataMetadata : IODataMetadata
	{
		private readonly SchemaDefinition _schemaDefinition;
		private readonly string _firstSegmentName;
		private readonly ICacheItemType _cacheItemType;

		/// <summary>
		/// Both optional arguments are read only by GetDisplayNameForRelationship,
		/// GetItemTypeNameById and IsItemTypeVersionable.
		/// </summary>
		public CwsODataMetadata(SchemaDefinition schemaDefinition, string firstSegmentName = null, ICacheItemType cacheItemType = null)
		{
			_schemaDefinition = schemaDefinition;
			_firstSegmentName = firstSegmentName;
			_cacheItemType = cacheItemType;
		}

		public string GetTypeOfRelatedItem(string itemTypeName, string propertyName)
		{
			// Property names match case-insensitively, and the first match across all merged types
			// wins; an unknown property is returned under its own name.
			var propertyDefinition = _schemaDefinition.GetTypesByOriginName(itemTypeName)
				.SelectMany(typeDefinition => typeDefinition.Value.Properties)
				.FirstOrDefault(property => string.Equals(property.Key, propertyName, StringComparison.OrdinalIgnoreCase))
				.Value;

			if (propertyDefinition is null)
			{
				return propertyName;
			}

			// Primitive and list properties have no related item type, so they give null.
			// Otherwise the referenced schema type's ItemType is returned, and an unknown type key
			// throws.
			return InnovatorPropertyTypesConverter.IsPrimitive(propertyDefinition.Type) || _schemaDefinition.Lists.ContainsKey(propertyDefinition.Type)
				? null
				: _schemaDefinition.Types[propertyDefinition.Type].ItemType;
		}

		public HashSet<string> GetRelationshipsNamesForItemType(string itemTypeName)
		{
			// Returns the ItemType names of the relationship types, not the relationship keys;
			// duplicates collapse in the set.
			return _schemaDefinition.GetTypesByOriginName(itemTypeName)
				.SelectMany(type => type.Value.Relationships)
				.Select(coll => coll.Value.Type)
				.Select(relType => _schemaDefinition.Types[relType].ItemType)
				.ToHashSet();
		}

		public HashSet<string> GetItemPropertiesNamesForItemType(string itemTypeName)
		{
			// Only primitives are excluded, so list-typed properties are counted here along with
			// item-typed ones.
			return _schemaDefinition.GetTypesByOriginName(itemTypeName)
				.SelectMany(type => type.Value.Properties)
				.Where(x => !InnovatorPropertyTypesConverter.IsPrimitive(x.Value.Type))
				.Select(x => x.Key)
				.ToHashSet();
		}

		public HashSet<string> GetItemPropertiesAndRelationshipsNamesForItemType(string itemTypeName)
		{
			return GetRelationshipsNamesForItemType(itemTypeName)
				.Concat(GetItemPropertiesNamesForItemType(itemTypeName))
				.ToHashSet();
		}

		public HashSet<string> GetPropertiesNamesForItemType(string itemTypeName)
		{
			return _schemaDefinition.GetTypesByOriginName(itemTypeName)
				.SelectMany(type => type.Value.Properties)
				.Select(prop => prop.Key)
				.ToHashSet();
		}

		public HashSet<string> GetXPropertiesNamesForItemType(string itemTypeName)
		{
			// Always empty, so the combined methods below add nothing from it.
			return new HashSet<string>();
		}

		public HashSet<string> GetPropertiesAndXPropertiesNamesForItemType(string itemTypeName)
		{
			return GetPropertiesNamesForItemType(itemTypeName)
				.Concat(GetXPropertiesNamesForItemType(itemTypeName))
				.ToHashSet();
		}

		public HashSet<string> GetAllPropertiesAndRelationshipsNamesForItemType(string itemTypeName)
		{
			return GetPropertiesNamesForItemType(itemTypeName)
				.Concat(GetXPropertiesNamesForItemType(itemTypeName))
				.Concat(GetRelationshipsNamesForItemType(itemTypeName))
				.ToHashSet();
		}

		public IDictionary<string, InnovatorPropertyInfo> GetPropertiesForItemType(string itemTypeName)
		{
			// Keys are grouped case-insensitively, so the same property on several merged types
			// becomes one entry built from its first definition.
			return _schemaDefinition.GetTypesByOriginName(itemTypeName)
				.SelectMany(type => type.Value.Properties)
				.GroupBy(prop => prop.Key, StringComparer.OrdinalIgnoreCase)
				.ToDictionary(group => group.Key, group =>
				{
					var propDef = group.First().Value;
					var type = propDef.Type;

					// Handle primitive
					if (InnovatorPropertyTypesConverter.IsPrimitive(type))
					{
						return new InnovatorPropertyInfo(group.Key, InnovatorPropertyTypesConverter.ConvertPrimitive(group.First().Value.Type), (string)null);
					}

					// A non-primitive type is an item reference if it is a key in Types; otherwise
					// it must be a key in Lists or the indexer throws.
					if (_schemaDefinition.Types.TryGetValue(type, out var referencedType))
					{
						// Handle item
						return new InnovatorPropertyInfo(group.Key, InnovatorDataType.Item, referencedType.ItemType);
					}
					else
					{
						// Handle list/Enum
						return new InnovatorPropertyInfo(group.Key, InnovatorDataType.List, _schemaDefinition.Lists[type].ListType);
					}
				});
		}

		public string GetItemTypeNameById(string itemtypeId)
		{
			var itemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Id, itemtypeId);

			// Maps the cached item type's name back to the ItemType spelling used in the schema,
			// compared case-insensitively.
			return _schemaDefinition.Types.FirstOrDefault(typeDefinition => string.Equals(typeDefinition.Value.ItemType, itemTypeInfo.Name, StringComparison.OrdinalIgnoreCase)).Value.ItemType;
		}

		public bool IsPolymorphic(string itemTypeName)
		{
			return false;
		}

		public bool IsItemTypeVersionable(string itemTypeName)
		{
			return _cacheItemType.GetItemType(CriteriaType.Name, itemTypeName).IsVersionable;
		}

		public string GetDisplayNameForRelationship(string relationshipName, XmlNode itemNode)
		{
			// The node's ancestor chain gives the route from the root type, named by the first
			// segment, down to the type that holds the relationship.
			var pathFromRoot = GetPathFromRoot(itemNode);

			var actualType = GetActualNodeType(pathFromRoot, _schemaDefinition.Types[_firstSegmentName]);

			// ItemType is compared to relationshipName ordinally, and the relationship's schema
			// key is returned; First throws if none matches.
			return actualType.Relationships
				.First(coll => _schemaDefinition.Types[coll.Value.Type].ItemType == relationshipName)
				.Key;
		}

		public bool IsParameterlessMethod(string methodName)
		{
			// Methods are matched by MethodName ordinally, not by dictionary key; an unknown
			// method or null Parameters gives false.
			return _schemaDefinition.Methods.Values.FirstOrDefault(m => m.MethodName.Equals(methodName, StringComparison.Ordinal))?.Parameters?.Count == 0;
		}

		private static List<XmlNode> GetPathFromRoot(XmlNode node)
		{
			// Index 0 holds the XmlDocument itself, because the document element's ParentNode is
			// the document and the document's is null.
			var path = new List<XmlNode>();

			while (node is not null)
			{
				path.Add(node);
				node = node.ParentNode;
			}

			path.Reverse();
			return path;
		}

		private TypeDefinition GetActualNodeType(List<XmlNode> path, TypeDefinition currentType)
		{
			// The walk starts at the sixth node and moves two levels per step. Each visited node
			// is either a Relationships wrapper or a property element. For a wrapper, the type
			// attribute of the following node picks the relationship type. For a property element,
			// its name picks the property's type. The step of two skips the node below either.
			for (int i = 5; i < path.Count; i += 2)
			{
				if (path[i].Name == "Relationships")
				{
					var nextType = path[i + 1].Attributes["type"].Value;
					currentType = currentType.Relationships
						.Select(coll => _schemaDefinition.Types[coll.Value.Type])
						.First(type => type.ItemType == nextType);
				}
				else
				{
					var propertyName = path[i].Name;
					var typeName = currentType.Properties[propertyName].Type;
					// The Properties and Types indexers and the First above throw when the path
					// names something the schema lacks.
					currentType = _schemaDefinition.Types[typeName];
				}
			}

			return currentType;
		}
	}

	internal class CollectionDefinition
	{
		public string Type { get; set; }
		public string Condition { get; set; }
	}

	internal class RelationshipDefinition
	{
		public string Type { get; set; }
		public string Condition { get; set; }
	}

	internal class MultiValueListDefinition
	{
		public string Type { get; set; }
	}

	internal class ListDefinition
	{
		public string ListType { get; set; }
		public IList<string> Values { get; set; }
	}

	internal class MethodDefinition
	{
		public string MethodName { get; set; }
		public MethodTypeDefinition Return { get; set; }
		/// <summary>
		/// A null or empty BoundTo marks an unbound action, for which GetMethodReturnTypeDefinition
		/// uses Return directly.
		/// </summary>
		public IList<BoundDefinition> BoundTo { get; set; }
		/// <summary>
		/// Defaults to empty, so a method that lists no parameters counts as parameterless in
		/// IsParameterlessMethod.
		/// </summary>
		public IDictionary<string, MethodTypeDefinition> Parameters { get; set; } = new Dictionary<string, MethodTypeDefinition>();
	}

	internal class MethodTypeDefinition
	{
		public string Type { get; set; }
		public bool IsCollection { get; set; }
	}

	internal class BoundDefinition
	{
		public string Type { get; set; }
		public bool IsCollection { get; set; }
		public MethodTypeDefinition Return { get; set; }
	}

	internal class PropertyDefinition
	{
		public string Type { get; set; }
		public bool IsRequired { get; set; }
	}

	internal class SchemaDefinition
	{
		public string FormatVersion { get; set; } = "1.0";
		/// <summary>
		/// Keyed by schema type name, while each value's ItemType holds the server item type name
		/// that the lookups compare against.
		/// </summary>
		public IDictionary<string, TypeDefinition> Types { get; set; } = new Dictionary<string, TypeDefinition>();
		public IDictionary<string, ListDefinition> Lists { get; set; } = new Dictionary<string, ListDefinition>();
		public IDictionary<string, MethodDefinition> Methods { get; set; } = new Dictionary<string, MethodDefinition>();
	}

	internal class TypeDefinition
	{
		public string ItemType { get; set; }
		public IList<string> Actions { get; set; }
		public IDictionary<string, PropertyDefinition> Properties { get; set; } = new Dictionary<string, PropertyDefinition>();
		public IDictionary<string, CollectionDefinition> Collections { get; set; } = new Dictionary<string, CollectionDefinition>();
		/// <summary>
		/// JsonIgnore keeps both dictionaries out of System.Text.Json serialization, so they start
		/// empty and must be filled in code.
		/// </summary>
		[JsonIgnore]
		public IDictionary<string, RelationshipDefinition> Relationships { get; set; } = new Dictionary<string, RelationshipDefinition>();
		[JsonIgnore]
		public IDictionary<string, MultiValueListDefinition> MultiValueLists { get; set; } = new Dictionary<string, MultiValueListDefinition>();
	}
}
