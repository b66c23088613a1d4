using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core
{
	/// <summary>A cached xClassificationTree: its classes and the item types it may classify.</summary>
	public class XClassificationTreeInfo
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Label { get; set; }
		/// <summary>The tree's classes as the tree item stores them.</summary>
		public string ClassificationHierarchy { get; set; }
		public string ItemNumber { get; set; }
		public bool SelectOnlyLeafClass { get; set; }
		public bool SelectOnlySingleClass { get; set; }
		public List<XClassInfo> XClasses { get; } = new List<XClassInfo>();
		public List<XClassificationTreeItemType> AllowedItemTypes { get; } = new List<XClassificationTreeItemType>();

		/// <summary>The tree's classes, each with the definitions of its own properties read from the cache.</summary>
		public ICollection<XClassInfo> GetXClasses(ICacheXProperties cache)
		{
			foreach (XClassInfo xClass in XClasses)
			{
				xClass.GetOwnClassProperties(cache);
			}

			return XClasses;
		}
	}

	/// <summary>An item type a tree may classify (xClassificationTree_ItemType).</summary>
	public class XClassificationTreeItemType
	{
		public string Id { get; set; }
		public string ItemTypeId { get; set; }
	}

	/// <summary>One class of a tree (xClass).</summary>
	public class XClassInfo
	{
		public string Id { get; set; }
		public string RefId { get; set; }
		public string Name { get; set; }
		public string Label { get; set; }
		public string XPropertiesSortOrder { get; set; }
		public string SourceId { get; set; }
		/// <summary>The properties the class itself allows (xClass_xPropertyDefinition), not those it inherits.</summary>
		public List<ClassAllowedXProperty> OwnProperties { get; } = new List<ClassAllowedXProperty>();

		/// <summary>The class's own properties, with their definitions filled from the cache.</summary>
		public IList<ClassAllowedXProperty> GetOwnClassProperties(ICacheXProperties cache)
		{
			var definitions = cache.GetXProperties(OwnProperties.Select(p => p.XPropertyId));
			foreach (ClassAllowedXProperty property in OwnProperties)
			{
				property.XPropertyDefinitionInfo = definitions.TryGetValue(property.XPropertyId, out var definition) ? definition : null;
			}

			return OwnProperties.Where(p => p.XPropertyDefinitionInfo != null).ToList();
		}
	}

	/// <summary>An xProperty a class allows, with the class's own settings for it.</summary>
	public class ClassAllowedXProperty
	{
		public string RelationshipId { get; set; }
		public string XPropertyId { get; set; }
		public bool IsInactive { get; set; }
		public string Label { get; set; }
		public string DefaultValue { get; set; }
		public bool Readonly { get; set; }
		public bool IsRequired { get; set; }
		public PropertyInfo XPropertyDefinitionInfo { get; set; }
	}
}
