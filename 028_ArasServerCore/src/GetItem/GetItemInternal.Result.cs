using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using I18NUtils = Aras.I18NUtils;

namespace Aras.Server.Core
{
	public partial class GetItemInternal
	{
		/// <summary>One request item read: its item type, the properties it answers and how it pages and nests.</summary>
		private sealed class GetRequest
		{
			public GetRequest(GetItemInternal owner, ItemTypeInfo itemType, XmlElement item, bool ignorePermissions, int levels, int maxRecords)
			{
				ItemType = itemType;
				Item = item;
				IgnorePermissions = ignorePermissions;
				Levels = Number(item, "levels") ?? levels;
				MaxRecords = Number(item, "maxRecords") ?? maxRecords;
				Page = Number(item, "page") ?? 0;
				PageSize = Number(item, "pagesize") ?? 0;
				Offset = Number(item, "offset");
				Fetch = Number(item, "fetch");
				OrderBy = item.HasAttribute("orderBy") ? item.GetAttribute("orderBy") : item.GetAttribute("order_by");
				ReturnMode = item.GetAttribute("returnMode");
				RelatedExpand = item.GetAttribute("related_expand") != "0";
				if (item.HasAttribute("id") || item.HasAttribute("idlist"))
				{
					Ids = (item.GetAttribute("id") is { Length: > 0 } id ? id : item.GetAttribute("idlist"))
						.Split(',').Select(id => id.Trim().Trim('\'')).Where(id => id.Length > 0).ToList();
				}

				Select = ParseSelect(item.GetAttribute("select"));
				Columns = Select == null
					? itemType.GetProperties(owner._cacheProperties).Where(p => p.CanBeSelectedFromDatabase && !p.IsTranslation).ToList()
					: Select.Keys.Select(name => owner.FindProperty(itemType, name)).Where(p => p != null && p.CanBeSelectedFromDatabase).ToList();
				foreach (XmlElement property in item.ChildNodes.OfType<XmlElement>().Where(e => e.SelectSingleNode("Item") != null))
				{
					var propertyInfo = owner.FindProperty(itemType, property.LocalName);
					if (propertyInfo?.DataType == InnovatorDataType.Item && !Columns.Contains(propertyInfo))
					{
						Columns.Add(propertyInfo);
					}
				}

				var languages = item.GetAttribute("language").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
				var allLanguages = languages.Contains("*") ? owner._cacheI18NHelper.GetLanguagesList().Select(l => l.Code).ToArray() : languages;
				Translations = Columns.Where(p => p.DataType == InnovatorDataType.MultilingualString)
					.SelectMany(p => allLanguages.Select(code => owner._cacheProperties.GetPropertyInfo(itemType.Id, p.Name, code)))
					.Where(t => t != null).ToList();
			}

			public ItemTypeInfo ItemType { get; }

			public XmlElement Item { get; }

			public bool IgnorePermissions { get; }

			public int Levels { get; }

			public int MaxRecords { get; }

			public int Page { get; }

			public int PageSize { get; }

			public int? Offset { get; }

			public int? Fetch { get; }

			public string OrderBy { get; }

			/// <summary>countOnly answers the number of items alone.</summary>
			public string ReturnMode { get; }

			/// <summary>Whether a relationship's related item is read into its related_id.</summary>
			public bool RelatedExpand { get; }

			/// <summary>The ids of the id or idlist attribute, or null.</summary>
			public IList<string> Ids { get; }

			/// <summary>The selected names, each with the select of its item's properties (or null); null selects every property.</summary>
			public IDictionary<string, string> Select { get; }

			/// <summary>The properties the answer holds, in order.</summary>
			public List<PropertyInfo> Columns { get; }

			/// <summary>The columns of the multilingual properties in the languages asked for.</summary>
			public List<PropertyInfo> Translations { get; }

			public bool IsPaged => Page > 0 && PageSize > 0;

			private static int? Number(XmlElement item, string name)
			{
				return int.TryParse(item.GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : null;
			}

			/// <summary>"a, b(c,d(e))" gives a and b with "c,d(e)"; an empty select or "*" selects everything.</summary>
			private static IDictionary<string, string> ParseSelect(string select)
			{
				if (string.IsNullOrWhiteSpace(select) || select.Trim() == "*")
				{
					return null;
				}

				var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				int depth = 0, start = 0;
				for (int i = 0; i <= select.Length; i++)
				{
					char c = i < select.Length ? select[i] : ',';
					depth += c == '(' ? 1 : c == ')' ? -1 : 0;
					if (c == ',' && depth == 0)
					{
						string entry = select.Substring(start, i - start).Trim();
						int open = entry.IndexOf('(');
						if (entry.Length > 0)
						{
							result[open < 0 ? entry : entry.Substring(0, open).Trim()] = open < 0 ? null : entry.Substring(open + 1).TrimEnd(')', ' ');
						}

						start = i + 1;
					}
				}

				return result;
			}
		}

		/// <summary>An item read, with the source item it was read under (for a relationship).</summary>
		private sealed class FoundItem
		{
			public XmlElement Element { get; set; }

			public string SourceId { get; set; }
		}

		/// <summary>
		/// Runs the request's select (for relationships, of those under the source ids), writes each
		/// row as an Item element of doc, then reads the item properties and relationships it nests.
		/// itemMax is the number of items of a paged or counted get.
		/// </summary>
		private List<FoundItem> Run(GetRequest request, XmlDocument doc, ICollection<string> sourceIds, out int itemMax)
		{
			var output = request.Columns.ToList();
			var expansions = GetExpansions(request);
			AddColumn(request, "id");
			AddColumn(request, "keyed_name");
			if (sourceIds != null)
			{
				AddColumn(request, "source_id");
			}

			if (request.ItemType.ImplementationType == ImplementationType.Polymorphic)
			{
				AddColumn(request, "itemtype");
			}

			QueryDataInfo queryDataInfo = BuildQuery(request, "can_get", sourceIds);
			itemMax = 0;
			if (request.IsPaged || request.ReturnMode == "countOnly")
			{
				using var count = Db.ExecuteSelectCommand(ComposeSelect(queryDataInfo, true, request), queryDataInfo.DbCommandParameters);
				itemMax = Convert.ToInt32(count[0], CultureInfo.InvariantCulture);
				itemMax = request.MaxRecords > 0 ? Math.Min(itemMax, request.MaxRecords) : itemMax;
				if (request.ReturnMode == "countOnly")
				{
					return new List<FoundItem>();
				}
			}

			var found = new List<FoundItem>();
			using (var rows = Db.ExecuteSelectCommand(ComposeSelect(queryDataInfo, false, request), queryDataInfo.DbCommandParameters))
			{
				QueryExecuted?.Invoke(this, new QueryExecutedEventArgs(request.ItemType, request.Item, rows));
				for (rows.MoveFirst(); !rows.Eof; rows.MoveNext())
				{
					found.Add(new FoundItem
					{
						Element = WriteItem(rows, request, output, doc),
						SourceId = sourceIds == null ? null : rows.GetValue<string>("source_id"),
					});
				}
			}

			if (request.IsPaged)
			{
				string pageMax = ((itemMax + request.PageSize - 1) / request.PageSize).ToString(CultureInfo.InvariantCulture);
				foreach (FoundItem item in found)
				{
					item.Element.SetAttribute("page", request.Page.ToString(CultureInfo.InvariantCulture));
					item.Element.SetAttribute("pagemax", pageMax);
					item.Element.SetAttribute("itemmax", itemMax.ToString(CultureInfo.InvariantCulture));
				}
			}

			if (found.Count > 0)
			{
				foreach (var expansion in expansions)
				{
					ReadItemProperty(request, expansion.Key, expansion.Value, found, doc);
				}

				ReadRelationships(request, found, doc);
			}

			return found;
		}

		private void AddColumn(GetRequest request, string name)
		{
			if (!request.Columns.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) && FindProperty(request.ItemType, name) is PropertyInfo property)
			{
				request.Columns.Add(property);
			}
		}

		/// <summary>
		/// The item properties whose items the answer holds, each with the request item for them: one
		/// given in the request's property element, one of the select's "property(...)", the related
		/// item of a relationship (unless related_expand is 0), or any item property while levels remain or
		/// the request has expand="1".
		/// </summary>
		private Dictionary<PropertyInfo, XmlElement> GetExpansions(GetRequest request)
		{
			var expansions = new Dictionary<PropertyInfo, XmlElement>();
			foreach (PropertyInfo property in request.Columns.Where(p => p.DataType == InnovatorDataType.Item && !string.IsNullOrEmpty(p.DataSource)))
			{
				XmlElement nested = request.Item.SelectSingleNode(property.Name + "/Item") as XmlElement;
				string select = null;
				if (nested == null && !(request.Select != null && request.Select.TryGetValue(property.Name, out select) && select != null)
					&& !(property.Name == "related_id" && request.ItemType.IsRelationship && request.RelatedExpand) && request.Levels <= 0
					&& request.Item.GetAttribute("expand") != "1")
				{
					continue;
				}

				ItemTypeInfo target = _cacheItemType.TryGetItemType(CriteriaType.Id, property.DataSource);
				if (target == null)
				{
					continue;
				}

				nested = (XmlElement)(nested?.CloneNode(true) ?? NewRequest(target.Name, select).DocumentElement);
				nested.SetAttribute("type", target.Name);
				nested.RemoveAttribute("typeId");
				nested.RemoveAttribute("where");
				expansions[property] = nested;
			}

			return expansions;
		}

		/// <summary>Reads the items the property points at, by one get, into the property elements of the found items.</summary>
		private void ReadItemProperty(GetRequest request, PropertyInfo property, XmlElement nested, List<FoundItem> found, XmlDocument doc)
		{
			var ids = found.Select(f => f.Element.SelectSingleNode(property.Name)?.InnerText).Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
			if (ids.Count == 0)
			{
				return;
			}

			nested.SetAttribute("idlist", string.Join(",", ids));
			nested.RemoveAttribute("id");
			var target = new GetRequest(this, _cacheItemType.GetItemType(nested), nested, request.IgnorePermissions, request.Levels - 1, 0);
			var items = Run(target, doc, null, out _).ToDictionary(i => i.Element.GetAttribute("id"), i => i.Element, StringComparer.OrdinalIgnoreCase);
			foreach (FoundItem item in found)
			{
				if (item.Element.SelectSingleNode(property.Name) is XmlElement element && items.TryGetValue(element.InnerText, out XmlElement read))
				{
					element.InnerText = string.Empty;
					element.AppendChild(read.CloneNode(true));
				}
			}
		}

		/// <summary>
		/// Reads the relationships the request nests (or, while levels remain, those of every
		/// relationship type of its item type) of all found items at once, into their Relationships.
		/// </summary>
		private void ReadRelationships(GetRequest request, List<FoundItem> found, XmlDocument doc)
		{
			var requests = (request.Item.SelectSingleNode("Relationships")?.SelectNodes("Item").Cast<XmlElement>() ?? Enumerable.Empty<XmlElement>()).ToList();
			if (requests.Count == 0 && request.Levels > 0)
			{
				requests = _cacheRelationshipType.GetRelTypesList(request.ItemType.Id, false)
					.Select(r => _cacheItemType.TryGetItemType(CriteriaType.Id, r.RelationshipId)).Where(t => t != null)
					.Select(t => NewRequest(t.Name, null).DocumentElement).ToList();
			}

			if (requests.Count == 0)
			{
				return;
			}

			var parents = found.ToDictionary(f => f.Element.GetAttribute("id"), f => (XmlElement)f.Element.AppendChild(doc.CreateElement("Relationships")),
				StringComparer.OrdinalIgnoreCase);
			foreach (XmlElement relationshipRequest in requests)
			{
				var relationships = new GetRequest(this, _cacheItemType.GetItemType(relationshipRequest), relationshipRequest, request.IgnorePermissions, request.Levels - 1, 0);
				foreach (FoundItem relationship in Run(relationships, doc, parents.Keys, out _))
				{
					if (relationship.SourceId != null && parents.TryGetValue(relationship.SourceId, out XmlElement parent))
					{
						parent.AppendChild(relationship.Element);
					}
				}
			}
		}

		/// <summary>
		/// The row as an Item element: type, typeId and id, then each property with a value (an item
		/// property with the keyed name and type of the item it points at; a multilingual one with its
		/// columns in the languages asked for).
		/// </summary>
		private XmlElement WriteItem(InnovatorDataSet row, GetRequest request, List<PropertyInfo> output, XmlDocument doc)
		{
			ItemTypeInfo itemType = request.ItemType;
			if (itemType.ImplementationType == ImplementationType.Polymorphic && row.GetValue<string>("itemtype") is string typeId)
			{
				itemType = _cacheItemType.TryGetItemType(CriteriaType.Id, typeId) ?? itemType;
			}

			var item = doc.CreateElement("Item");
			item.SetAttribute("type", itemType.Name);
			item.SetAttribute("typeId", itemType.Id);
			item.SetAttribute("id", row.GetValue<string>("id"));
			var i18nContext = _sessionI18nProvider.GetSessionI18nContext();
			foreach (PropertyInfo property in output.Concat(request.Translations))
			{
				object value = row[ColumnAlias(property), null];
				if (value == null)
				{
					continue;
				}

				XmlElement element = property.XmlElement(item, true, false, i18nContext);
				element.InnerText = FormatValue(property, value, i18nContext);
				if (property.DataType == InnovatorDataType.Item && _cacheItemType.TryGetItemType(CriteriaType.Id, property.DataSource ?? string.Empty) is ItemTypeInfo target)
				{
					element.SetAttribute("type", target.Name);
					if (row[property.Name + "$keyed_name", null] is string keyedName)
					{
						element.SetAttribute("keyed_name", keyedName);
					}

					// An item type's reference also carries its name, as 003's element event reads it.
					if (target.Name == "ItemType" && _cacheItemType.TryGetItemType(CriteriaType.Id, element.InnerText) is ItemTypeInfo referenced)
					{
						element.SetAttribute("name", referenced.Name);
					}
				}
			}

			// Every item's id carries the item's type and keyed name, as the answer's readers take them.
			var id = item["id"] ?? (XmlElement)item.PrependChild(doc.CreateElement("id"));
			id.InnerText = row.GetValue<string>("id");
			id.SetAttribute("type", itemType.Name);
			if (row["keyed_name", null] is string idKeyedName)
			{
				id.SetAttribute("keyed_name", idKeyedName);
			}

			return item;
		}

		/// <summary>A value as AML holds it: a date as neutral text in the session's time zone, a number in the invariant culture.</summary>
		private static string FormatValue(PropertyInfo property, object value, ISessionI18nContext i18nContext)
		{
			if (value is DateTime date)
			{
				return I18NUtils.DateTimeConverter.ToLocalString(i18nContext?.GetTimeZone(), date);
			}

			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
