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
		public string Id { get; set; }
		public string Name { get; set; }
		/// <summary>The display pattern, such as a date pattern name.</summary>
		public string Pattern { get; set; }
		/// <summary>For an extended property, the table its values are stored in.</summary>
		public string StorageTable { get; set; }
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
	}

	/// <summary>The properties of one item type.</summary>
	public class PropertiesList : List<PropertyInfo>
	{
		public PropertiesList(IEnumerable<PropertyInfo> properties) : base(properties)
		{
		}
	}
}
