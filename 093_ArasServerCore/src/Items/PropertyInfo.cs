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
	}

	/// <summary>The properties of one item type.</summary>
	public class PropertiesList : List<PropertyInfo>
	{
		public PropertiesList(IEnumerable<PropertyInfo> properties) : base(properties)
		{
		}
	}
}
