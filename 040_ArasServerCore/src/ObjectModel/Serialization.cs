using System.Collections.Generic;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal.ObjectModel;
using Aras.Server.Core.Abstractions.Internal.ObjectModel.Generic;

namespace Aras.Server.Core.ObjectModel.Serialization
{
	/// <summary>
	/// Writes item objects as AML: an Item element with the item's attributes and one element a
	/// property; a property without a value, or with a null value, is written is_null="1".
	/// </summary>
	public static class Serialization
	{
		public static void WriteToXmlWriter(XmlWriter writer, IEnumerable<ItemObject> items)
		{
			foreach (var item in items)
			{
				WriteToXmlWriter(writer, item);
			}
		}

		public static void WriteToXmlWriter(XmlWriter writer, ItemObject item)
		{
			writer.WriteStartElement("Item");
			foreach (var attribute in item.Attributes)
			{
				writer.WriteAttributeString(attribute.Key, attribute.Value);
			}

			foreach (var name in item.PropertyNames)
			{
				writer.WriteStartElement(name);
				var value = GetValue(item.Property(name));
				if (value == null)
				{
					writer.WriteAttributeString("is_null", "1");
				}
				else
				{
					writer.WriteString(System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
				}

				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		private static object GetValue(IProperty property)
		{
			var type = property.GetType();
			return (bool)type.GetProperty("HasValue").GetValue(property) ? type.GetProperty("Value").GetValue(property) : null;
		}
	}
}
