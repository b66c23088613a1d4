using System;
using System.Collections.Generic;

namespace Aras.Server.Core
{
	/// <summary>
	/// The cached definition of one property of an item type.
	/// </summary>
	[Serializable]
	public class PropertyInfo
	{
		/// <summary>The namespace of the i18n elements that carry a multilingual property's translations.</summary>
		public const string I18nNamespace = "http://www.aras.com/I18N";

		/// <summary>Counts two properties as one when their ids are equal.</summary>
		public static IEqualityComparer<PropertyInfo> IdComparer { get; } = EqualityComparer<PropertyInfo>.Create((a, b) => a?.Id == b?.Id, p => p.Id?.GetHashCode() ?? 0);

		/// <summary>True when the property is a column of its item type's table (neither federated nor foreign).</summary>
		public bool CanBeSelectedFromDatabase => !IsFederated && DataType != InnovatorDataType.Federated && DataType != InnovatorDataType.Foreign;

		/// <summary>
		/// The element that holds this property in the item, appended when missing and
		/// fillDocFromPropertyInfo is set (else null). A translation column (one with a language
		/// code) read without language nodes gets a new i18n element of its multilingual property
		/// in its language.
		/// </summary>
		public System.Xml.XmlElement XmlElement(System.Xml.XmlElement item, bool fillDocFromPropertyInfo, bool useLangNodes, ISessionI18nContext i18nContext)
		{
			if (useLangNodes || string.IsNullOrEmpty(LangCode) || string.IsNullOrEmpty(MlPropName))
				return item.SelectSingleNode(Name) as System.Xml.XmlElement ?? (fillDocFromPropertyInfo ? item.AppendNewNode(Name) : null);
			var element = item.OwnerDocument.CreateElement("i18n", MlPropName, I18nNamespace);
			element.SetAttribute("xml:lang", LangCode);
			return (System.Xml.XmlElement)item.AppendChild(element);
		}

		public string Id { get; set; }
		public string Name { get; set; }
		/// <summary>The display pattern, such as a date pattern name.</summary>
		public string Pattern { get; set; }
		/// <summary>For an extended property, the table its values are stored in.</summary>
		public string StorageTable { get; set; }
		/// <summary>An extended property (xPropertyDefinition), whose values live in its storage table.</summary>
		public bool IsExtended => !string.IsNullOrEmpty(StorageTable);
		public string DefaultValue { get; set; }
		/// <summary>A column holding one language's value of a multilingual property.</summary>
		public bool IsTranslation { get; set; }
		/// <summary>For a translation column, the name of its multilingual property.</summary>
		public string MlPropName { get; set; }
		/// <summary>The language of a translation column; empty for the property itself.</summary>
		public string LangCode { get; set; }
		public InnovatorDataType DataType { get; set; }
		/// <summary>For an item property, the id of the item type it points at.</summary>
		public string DataSource { get; set; }
		/// <summary>For a foreign property, the id of the property it shows on the item its source property points at.</summary>
		public string ForeignProperty { get; set; }
		public string Label { get; set; }
		public int? SortOrder { get; set; }
		/// <summary>The path of the class in the item type's class structure the property belongs to.</summary>
		public string ClassPath { get; set; }
		public bool NotUpdatable { get; set; }
		public bool IsFederated { get; set; }
		public bool IsRequired { get; set; }
		public int? StoredLength { get; set; }
		/// <summary>The id of the item type the property belongs to.</summary>
		public string SourceId { get; set; }
		/// <summary>Hidden in relationship grids.</summary>
		public bool IsHidden2 { get; set; }
		public bool Readonly { get; set; }
		public string ColumnAlignment { get; set; }
		public int? ColumnWidth { get; set; }
		/// <summary>The precision and scale of a decimal property.</summary>
		public int? Prec { get; set; }
		public int? Scale { get; set; }
		public string PrivatePermissionBehavior { get; set; }
		/// <summary>The place of the property's value in the item's keyed name; null when it has none.</summary>
		public int? KeyedNameOrder { get; set; }
	}

	/// <summary>The properties of one item type.</summary>
	public class PropertiesList : List<PropertyInfo>
	{
		public PropertiesList(IEnumerable<PropertyInfo> properties) : base(properties)
		{
		}
	}
}
