using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	public partial class GetItemInternal
	{
		/// <summary>Where a condition reads a property: the alias of its table and the property.</summary>
		public class PropertyReference
		{
			/// <summary>The table alias, unquoted.</summary>
			public string TableReference { get; set; }

			public PropertyInfo PropertyInfo { get; set; }
		}

		/// <summary>
		/// Reads the property elements of a request item as conditions: the property an element
		/// names, on the item type's table (aliased by its table name), and the property its
		/// propertyReference attribute names for a condition between two properties. An i18n element
		/// names its property's column in the language of its xml:lang.
		/// </summary>
		public class TwoSidePropertyNodeParser
		{
			private readonly IInnovatorDatabase _innovatorDatabase;
			private readonly ItemTypeInfo _itemTypeInfo;
			private readonly ICacheProperties _cacheProperties;
			private readonly II18NHelper _i18NHelper;
			private readonly ICollection<PropertyInfo> _xProperties;

			public TwoSidePropertyNodeParser(IInnovatorDatabase innovatorDatabase, ItemTypeInfo itemTypeInfo, ICacheProperties cacheProperties,
				II18NHelper i18NHelper, ICollection<PropertyInfo> xProperties)
			{
				_innovatorDatabase = innovatorDatabase;
				_itemTypeInfo = itemTypeInfo;
				_cacheProperties = cacheProperties;
				_i18NHelper = i18NHelper;
				_xProperties = xProperties;
			}

			public virtual PropertyReference GetPropertyReference(XmlElement node)
			{
				if (node == null)
				{
					return null;
				}

				string name = GetNodeName(node);
				if (node.NamespaceURI == PropertyInfo.I18nNamespace)
				{
					name = _i18NHelper.GetRealColumnNmByLangCode(name, node.GetAttribute("xml:lang"));
				}

				return new PropertyReference { TableReference = _itemTypeInfo.InstanceData, PropertyInfo = GetPropertyInfo(_itemTypeInfo.Id, name) };
			}

			/// <summary>The property the element's condition compares with, or null when it compares with its value.</summary>
			public virtual PropertyReference GetValuePropertyReference(XmlElement node)
			{
				if (node == null || !node.HasAttribute("propertyReference"))
				{
					return null;
				}

				return new PropertyReference
				{
					TableReference = _itemTypeInfo.InstanceData,
					PropertyInfo = GetPropertyInfo(_itemTypeInfo.Id, node.GetAttribute("propertyReference")),
				};
			}

			/// <summary>The property of the item type with that name, an extended one among those allowed; a name of none is refused.</summary>
			protected virtual PropertyInfo GetPropertyInfo(string itemTypeId, string propertyName)
			{
				var property = XProperties.IsXPropertyName(propertyName)
					? _xProperties.FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase))
					: _cacheProperties.GetPropertyInfo(itemTypeId, propertyName);
				return property ?? throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture,
					"The item type '{0}' has no property '{1}'.", _itemTypeInfo.Name, propertyName));
			}

			protected static string GetNodeName(XmlElement node)
			{
				return node.LocalName;
			}
		}

		/// <summary>
		/// The conditions of the node's property elements joined by op (" AND " or " OR "); and, or
		/// and not elements nest, elements with isCriteria="0" are no conditions. A property element
		/// holding an Item is met by the ids that item's get finds; a relationship item of Relationships
		/// by the sources of the relationships its get finds.
		/// </summary>
		public string GetCondition(XmlNode node, string op, QueryDataInfo queryDataInfo, bool ignorePermissions, TwoSidePropertyNodeParser parser, ItemTypeInfo itemType)
		{
			var conditions = new List<string>();
			foreach (XmlElement child in node?.ChildNodes.OfType<XmlElement>() ?? Enumerable.Empty<XmlElement>())
			{
				string condition;
				string name = child.NamespaceURI.Length == 0 ? child.LocalName.ToLowerInvariant() : child.LocalName;
				if (name == "and" || name == "or")
				{
					condition = GetCondition(child, name == "and" ? " AND " : " OR ", queryDataInfo, ignorePermissions, parser, itemType);
				}
				else if (name == "not")
				{
					queryDataInfo.NotConditionsCount++;
					condition = GetCondition(child, " AND ", queryDataInfo, ignorePermissions, parser, itemType);
					queryDataInfo.NotConditionsCount--;
					condition = condition.Length == 0 ? condition : "NOT (" + condition + ")";
				}
				else if (child.GetAttribute("isCriteria") == "0")
				{
					continue;
				}
				else if (name == "relationships")
				{
					condition = GetRelationshipsCondition(child, queryDataInfo, ignorePermissions, parser);
				}
				else
				{
					condition = GetPropertyCondition(child, queryDataInfo, ignorePermissions, parser);
				}

				if (condition.Length > 0)
				{
					conditions.Add("(" + condition + ")");
				}
			}

			return string.Join(op, conditions);
		}

		private string GetPropertyCondition(XmlElement node, QueryDataInfo queryDataInfo, bool ignorePermissions, TwoSidePropertyNodeParser parser)
		{
			PropertyReference reference = parser.GetPropertyReference(node);
			PropertyInfoSqlQueryBuilder builder = reference.PropertyInfo.GetSqlQueryBuilderInstance();
			if (node.SelectSingleNode("Item") is XmlElement nested)
			{
				if (!HasCriteria(nested))
				{
					return string.Empty;
				}

				ItemTypeInfo target = nested.HasAttribute("type") || nested.HasAttribute("typeId")
					? _cacheItemType.GetItemType(nested)
					: _cacheItemType.GetItemType(CriteriaType.Id, reference.PropertyInfo.DataSource);
				var ids = string.Equals(nested.GetAttribute("action"), "getxClassAndAllDescendants", StringComparison.OrdinalIgnoreCase)
					? ReadIdsAndDescendants(target, nested, ignorePermissions)
					: ReadIds(new GetRequest(this, target, nested, ignorePermissions, 0, 0));
				return InList(queryDataInfo, builder.GetPropertyReference(Db, reference.TableReference, "in", null, queryDataInfo, ignorePermissions), ids);
			}

			PropertyReference valueReference = parser.GetValuePropertyReference(node);
			string condition = node.GetAttribute("is_null") == "1" ? "is null" : node.GetAttribute("condition");
			string value = node.InnerText;
			if (condition.Length == 0 && valueReference == null && (value.Contains('*') || value.Contains('%')))
			{
				condition = "like";
			}

			var criteria = new PropertyCriteriaArgs(node, condition, value, node.GetAttribute("xml:lang"), ignorePermissions);
			var validator = _serverRequest ? WhereClauseValidator.ServerRequests : _whereClauseValidator;
			return valueReference == null
				? builder.ConvertCriteriaToSqlClause(_cacheItemType, _cacheProperties, Db, validator, reference.TableReference, criteria, queryDataInfo)
				: builder.ConvertCriteriaToSqlClause(_cacheItemType, _cacheProperties, Db, validator, reference.TableReference, criteria, queryDataInfo,
					valueReference.TableReference, valueReference.PropertyInfo);
		}

		/// <summary>The items that hold a relationship the get of each relationship item with criteria finds.</summary>
		private string GetRelationshipsCondition(XmlElement relationships, QueryDataInfo queryDataInfo, bool ignorePermissions, TwoSidePropertyNodeParser parser)
		{
			PropertyReference id = parser.GetPropertyReference(relationships.OwnerDocument.CreateElement("id"));
			string column = id.PropertyInfo.GetSqlQueryBuilderInstance().GetPropertyReference(Db, id.TableReference, "in", null, queryDataInfo, ignorePermissions);
			return string.Join(" AND ", relationships.ChildNodes.OfType<XmlElement>().Where(r => r.LocalName == "Item" && r.GetAttribute("isCriteria") != "0" && HasCriteria(r))
				.Select(r => "(" + InList(queryDataInfo, column, ReadIds(new GetRequest(this, _cacheItemType.GetItemType(r), r, ignorePermissions, 0, 0), "source_id").Distinct()) + ")"));
		}

		/// <summary>
		/// Whether a request item narrows what it gets: ids, a where clause, property conditions (a
		/// nested Item's only when it has criteria) or relationship items with criteria.
		/// </summary>
		private static bool HasCriteria(XmlElement item)
		{
			return item.HasAttribute("id") || item.HasAttribute("idlist") || item.HasAttribute("where")
				|| item.ChildNodes.OfType<XmlElement>().Any(c => c.GetAttribute("isCriteria") != "0" && (c.LocalName == "Relationships"
					? c.ChildNodes.OfType<XmlElement>().Any(r => r.GetAttribute("isCriteria") != "0" && HasCriteria(r))
					: c.SelectSingleNode("Item") is not XmlElement nested || HasCriteria(nested)));
		}

		/// <summary>The column holds one of the ids, each sent as a parameter; no ids hold for no row.</summary>
		private static string InList(QueryDataInfo queryDataInfo, string column, IEnumerable<string> ids)
		{
			var names = ids.Select(id => queryDataInfo.DbCommandParameters.AddUnique("ids", InnovatorDataType.Id, id)).ToList();
			return names.Count == 0 ? "1=0" : column + " IN (" + string.Join(",", names) + ")";
		}

		/// <summary>The property of the item type with that name (an extended one by its xp- name), or null.</summary>
		private PropertyInfo FindProperty(ItemTypeInfo itemType, string name)
		{
			return XProperties.IsXPropertyName(name)
				? _xProperties.GetAllowedXProperties(itemType.Id).FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
				: _cacheProperties.GetPropertyInfo(itemType.Id, name);
		}

		/// <summary>
		/// The select of the request's get, built but not run: its table (secured unless permissions
		/// are ignored) aliased by the table's name, the columns, the conditions of the request and of
		/// its ids and sources, and the order. QueryBuilt is raised before it is answered.
		/// </summary>
		private QueryDataInfo BuildQuery(GetRequest request, string permissionType, ICollection<string> sourceIds)
		{
			ItemTypeInfo itemType = request.ItemType;
			var queryDataInfo = new QueryDataInfo(itemType, request.Columns.Select(p => new SelectedColumnInfo(p)).ToList());
			string alias = itemType.InstanceData;
			var tableStatementProvider = new TableStatementProvider(this, request.IgnorePermissions, permissionType);
			queryDataInfo.FromTables.Append(tableStatementProvider.GetTableStatement(itemType, queryDataInfo)).Append(" AS ").Append(Db.QuoteName(alias));

			foreach (SelectedColumnInfo column in queryDataInfo.SelectedColumns)
			{
				column.PropertyInfo.GetSqlQueryBuilderInstance().PopulateQueryDataInfo(alias, column.PropertyInfo.Name, queryDataInfo, request.IgnorePermissions,
					column, _cacheItemType, _cacheProperties, _database, null, request.IgnorePermissions ? null : Permissions);
			}

			foreach (PropertyInfo translation in request.Translations)
			{
				translation.GetSqlQueryBuilderInstance().PopulateQueryDataInfo(alias, ColumnAlias(translation), queryDataInfo, request.IgnorePermissions,
					new SelectedColumnInfo(translation), _cacheItemType, _cacheProperties, _database, translation.LangCode, null);
			}

			var parser = new TwoSidePropertyNodeParser(Db, itemType, _cacheProperties, _i18NHelper, _xProperties.GetAllowedXProperties(itemType.Id));
			string condition = GetCondition(request.Item, " AND ", queryDataInfo, request.IgnorePermissions, parser, itemType);
			if (condition.Length > 0)
			{
				queryDataInfo.WhereConditions.Add(condition);
			}

			string table = Db.QuoteName(alias) + ".";
			if (request.Ids != null)
			{
				queryDataInfo.WhereConditions.Add(InList(queryDataInfo, table + "[ID]", request.Ids));
			}

			if (sourceIds != null)
			{
				queryDataInfo.WhereConditions.Add(InList(queryDataInfo, table + "[SOURCE_ID]", sourceIds));
			}

			if (request.Item.HasAttribute("where"))
			{
				// A column named by the table's full name (065's where clauses) is the alias's: the table is read through its secured function.
				queryDataInfo.WhereConditions.Add(_whereClauseValidator.ValidateAndEscapeWhereClause(request.Item.GetAttribute("where"))
					.Replace(Db.GetTableName(itemType.InstanceData) + ".", table, StringComparison.OrdinalIgnoreCase));
			}

			if (!request.IgnorePermissions && permissionType == "can_get")
			{
				// The secured function also answers the rows the user may only discover (1); a get reads those it may get (9).
				queryDataInfo.WhereConditions.Add(table + "[ID_$_PERMISSION] = 9");
			}

			queryDataInfo.OrderBy = GetOrderBy(request, queryDataInfo);
			AppendJoins(queryDataInfo);
			QueryBuilt?.Invoke(this, new QueryBuiltEventArgs(itemType, request.Item, queryDataInfo, tableStatementProvider, request.IgnorePermissions));
			AppendJoins(queryDataInfo);
			return queryDataInfo;
		}

		/// <summary>The name a column is read under: a language's column of a multilingual property as "name$de".</summary>
		private static string ColumnAlias(PropertyInfo property)
		{
			return property.IsTranslation ? property.MlPropName + "$" + property.LangCode : property.Name;
		}

		/// <summary>Puts the joins the builders added into the FROM part, each once.</summary>
		private static void AppendJoins(QueryDataInfo queryDataInfo)
		{
			foreach (string join in queryDataInfo.JoinStatements)
			{
				if (!queryDataInfo.FromTables.ToString().Contains(join, StringComparison.Ordinal))
				{
					queryDataInfo.FromTables.Append(' ').Append(join);
				}
			}
		}

		/// <summary>The ORDER BY list of the request's orderBy ("name DESC,created_on"), or null.</summary>
		private string GetOrderBy(GetRequest request, QueryDataInfo queryDataInfo)
		{
			var orderBy = new List<string>();
			foreach (string part in request.OrderBy.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				var match = Regex.Match(part, @"^(\S+)(?:\s+(asc|desc))?$", RegexOptions.IgnoreCase);
				PropertyInfo property = match.Success ? FindProperty(request.ItemType, match.Groups[1].Value) : null;
				if (property == null)
				{
					throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture, "The item type '{0}' cannot be ordered by '{1}'.", request.ItemType.Name, part));
				}

				orderBy.Add(property.GetSqlQueryBuilderInstance().GetPropertyReference(Db, request.ItemType.InstanceData, null, null, queryDataInfo, request.IgnorePermissions)
					+ (string.Equals(match.Groups[2].Value, "desc", StringComparison.OrdinalIgnoreCase) ? " DESC" : string.Empty));
			}

			return orderBy.Count == 0 ? null : string.Join(", ", orderBy);
		}

		/// <summary>
		/// The select text of the built query: the count of its rows, or its rows limited by the
		/// request's maxRecords, page and pagesize, or offset and fetch (those per value of the
		/// fetch partition column when one is set).
		/// </summary>
		private string ComposeSelect(QueryDataInfo queryDataInfo, bool countOnly, GetRequest request)
		{
			var conditions = queryDataInfo.WhereConditions.Where(c => !string.IsNullOrEmpty(c)).Select(c => "(" + c + ")").ToList();
			string from = " FROM " + queryDataInfo.FromTables + (conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", conditions));
			if (countOnly)
			{
				return "SELECT COUNT(*) AS [count]" + from;
			}

			string columns = string.Join(", ", queryDataInfo.SelectStatements);
			int? offset = request.Offset;
			int? fetch = request.Fetch;
			if (request.IsPaged)
			{
				offset = (request.Page - 1) * request.PageSize;
				fetch = request.MaxRecords > 0 ? Math.Max(0, Math.Min(request.PageSize, request.MaxRecords - offset.Value)) : request.PageSize;
			}

			string orderBy = queryDataInfo.OrderBy;
			if (offset == null && fetch == null)
			{
				string top = request.MaxRecords > 0 ? "TOP " + request.MaxRecords.ToString(CultureInfo.InvariantCulture) + " " : string.Empty;
				return "SELECT " + top + columns + from + (orderBy == null ? string.Empty : " ORDER BY " + orderBy);
			}

			orderBy ??= Db.QuoteName(queryDataInfo.ItemType.InstanceData) + ".[ID]";
			if (!string.IsNullOrEmpty(queryDataInfo.FetchPartitionProperty))
			{
				string range = "[paged].[$row] > " + (offset ?? 0).ToString(CultureInfo.InvariantCulture)
					+ (fetch == null ? string.Empty : " AND [paged].[$row] <= " + ((offset ?? 0) + fetch.Value).ToString(CultureInfo.InvariantCulture));
				return "SELECT * FROM (SELECT " + columns + ", ROW_NUMBER() OVER (PARTITION BY " + queryDataInfo.FetchPartitionProperty + " ORDER BY " + orderBy
					+ ") AS [$row]" + from + ") AS [paged] WHERE " + range;
			}

			return "SELECT " + columns + from + " ORDER BY " + orderBy + " OFFSET " + (offset ?? 0).ToString(CultureInfo.InvariantCulture) + " ROWS"
				+ (fetch == null ? string.Empty : " FETCH NEXT " + fetch.Value.ToString(CultureInfo.InvariantCulture) + " ROWS ONLY");
		}

		/// <summary>The ids (or the values of another id column) of the items the request gets.</summary>
		private List<string> ReadIds(GetRequest request, string column = "id")
		{
			request.Columns.Clear();
			request.Columns.Add(FindProperty(request.ItemType, column));
			request.Translations.Clear();
			var queryDataInfo = BuildQuery(request, "can_get", null);
			using var rows = Db.ExecuteSelectCommand(ComposeSelect(queryDataInfo, false, request), queryDataInfo.DbCommandParameters);
			return rows.Enumerate().Select(r => r.GetValue<string>(column)).ToList();
		}

		/// <summary>The ids of the items the request item gets and, at every depth, of the items whose parent is one of them.</summary>
		private List<string> ReadIdsAndDescendants(ItemTypeInfo itemType, XmlElement item, bool ignorePermissions)
		{
			var ids = ReadIds(new GetRequest(this, itemType, item, ignorePermissions, 0, 0));
			for (var level = ids; level.Count > 0; ids.AddRange(level))
			{
				var children = NewRequest(itemType.Name, null).DocumentElement;
				var parents = (XmlElement)children.AppendChild(children.OwnerDocument.CreateElement("parent")).AppendChild(children.OwnerDocument.CreateElement("Item"));
				parents.SetAttribute("idlist", string.Join(",", level));
				level = ReadIds(new GetRequest(this, itemType, children, ignorePermissions, 0, 0)).Except(ids).ToList();
			}

			return ids;
		}
	}
}
