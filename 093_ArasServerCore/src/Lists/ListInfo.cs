using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	/// <summary>A List or Filter List item with its values in sort order.</summary>
	[Serializable]
	public class ListInfo : ICacheable
	{
		/// <summary>Which relationships of the list GetRelationships reads.</summary>
		public enum TypeOfRelationship
		{
			Any,
			Regular,
			ListValues,
			ItemsAndFiltersList,
		}

		[Serializable]
		public class value
		{
			public string Value { get; set; }

			public string Label { get; set; }
		}

		public string Id { get; set; }

		public string Name { get; set; }

		public string KeyedName { get; set; }

		public value[] ValueArr { get; set; } = [];

		public static ArrayList GetKey(string criteriaValue, CriteriaType criteria) => new ArrayList(3) { "ListInfo", criteria, criteriaValue };

		public static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(["List", "Value", "Filter List", "Filter Value"]);

		/// <summary>Null when no List or Filter List matches.</summary>
		public static ListInfo GetInstance(string criteriaValue, CriteriaType criteria, IInnovatorDatabase database)
		{
			// A list's keyed name is its name.
			string column = criteria == CriteriaType.Id ? "id" : "name";
			foreach (var (listTable, valueTable) in new[] { ("List", "Value"), ("Filter List", "Filter Value") })
			{
				using var rs = database.ExecuteSelectCommand(
					"SELECT [id], [name], [keyed_name] FROM " + database.GetTableName(listTable) + " WHERE [" + column + "]=@value",
					new InnovatorDBCommandParameterCollection { { "@value", InnovatorDataType.String, criteriaValue } });
				if (rs.Eof)
				{
					continue;
				}

				var list = new ListInfo { Id = rs.GetValue<string>("id"), Name = rs.GetValue<string>("name"), KeyedName = rs.GetValue<string>("keyed_name") };
				using var values = database.ExecuteSelectCommand(
					"SELECT [value], [label] FROM " + database.GetTableName(valueTable) + " WHERE [source_id]=@id ORDER BY [sort_order]",
					new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.Id, list.Id } });
				var valueList = new List<value>();
				for (; !values.Eof; values.MoveNext())
				{
					valueList.Add(new value { Value = values.GetValue<string>("value"), Label = values.GetValue<string>("label") });
				}

				list.ValueArr = valueList.ToArray();
				return list;
			}

			return null;
		}

		/// <summary>The list as a List element with one Value element (value and label attributes) a value.</summary>
		public XmlElement ToXml(XmlDocument doc)
		{
			XmlElement list = doc.CreateElement("List");
			list.SetAttribute("id", Id);
			foreach (value v in ValueArr)
			{
				XmlElement valueElement = doc.CreateElement("Value");
				valueElement.SetAttribute("value", v.Value);
				valueElement.SetAttribute("label", v.Label);
				list.AppendChild(valueElement);
			}

			return list;
		}

		/// <summary>
		/// The Value items of the list, and for Any and ItemsAndFiltersList its Filter Value items too,
		/// read through getItem (so with the caller's permissions) with the given select, in sort order.
		/// </summary>
		public XmlElement[] GetRelationships(TypeOfRelationship type, string select, IGetItem getItem)
		{
			var types = type is TypeOfRelationship.Any or TypeOfRelationship.ItemsAndFiltersList
				? new[] { "Value", "Filter Value" }
				: new[] { "Value" };
			var result = new List<XmlElement>();
			foreach (string relType in types)
			{
				var query = new XmlDocument();
				query.LoadXml(string.Format(CultureInfo.InvariantCulture,
					"<Item type='{0}' action='get' orderBy='sort_order'{1}><source_id>{2}</source_id></Item>",
					relType,
					string.IsNullOrEmpty(select) ? string.Empty : " select='" + SecurityElement.Escape(select) + "'",
					SecurityElement.Escape(Id)));
				foreach (XmlElement item in getItem.GetItem(query).SelectNodes("//Result/Item"))
				{
					result.Add(item);
				}
			}

			return result.ToArray();
		}

		public string[] GetGuidsItemDependsOn() => [Id];
	}
}
