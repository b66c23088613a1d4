using System.Globalization;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.MetaData.ItemType.Events.Default;
using I18NUtils = Aras.I18NUtils;

namespace Aras.Server.Core
{
	/// <summary>
	/// The AML engine's writes: add and create, edit, update and merge, delete and purge, skip, lock
	/// and unlock, version. Each writes the item type's table with the system properties it keeps
	/// (created and modified by and on, generation, is_current, locked_by_id, keyed_name,
	/// config_id, permission), checks the item's permission (can_add, can_update, can_delete) and
	/// its lock, raises the item type's server events (unless the item sends serverEvents="0") and
	/// applies the actions of the relationships and nested items the request holds. The answer is
	/// the items as the get engine reads them, or only their type and id with doGetItem="0"; a
	/// failure is the answer's fault.
	/// </summary>
	internal sealed partial class ItemActionsInternal : IAddItem, ICreateItemModule, IEditItemModule, IUpdateItem, IDelete, ISkipItemModule, IVersionItem
	{
		/// <summary>The system properties an edit leaves as they are, unless its instructions let it write them.</summary>
		private static readonly HashSet<string> SystemProperties = new(StringComparer.OrdinalIgnoreCase)
		{
			"id", "config_id", "created_on", "created_by_id", "modified_on", "modified_by_id", "locked_by_id", "is_current", "generation",
			"new_version", "is_released", "current_state", "state", "major_rev", "minor_rev", "itemtype", "release_date", "effective_date", "superseded_date",
		};

		private readonly IDatabase _database;
		private readonly ICache _cache;
		private readonly ICacheItemType _cacheItemType;
		private readonly ICacheProperties _cacheProperties;
		private readonly ICacheRelationshipType _cacheRelationshipType;
		private readonly PermissionsInternal _permissions;
		private readonly IGetItem _getItem;
		private readonly IErrorLookup _errorLookup;
		private readonly ILogonUserInfo _logonUserInfo;
		private readonly IGuidModule _guid;
		private readonly ISessionI18nProvider _sessionI18nProvider;
		private readonly IActionProcessor _actionProcessor;
		private readonly Lazy<IApplyItem> _applyItem;
		private readonly ISequence _sequence;
		private readonly RevisionsInternal _revisions;
		private readonly KeyedNameInternal _keyedName;
		private readonly IVersioningDisciplineFactory _versioningDisciplineFactory;
		private readonly IWhereClauseValidator _whereClauseValidator;
		private readonly Lazy<IChangeTracker> _changeTracker;

		public ItemActionsInternal(IDatabase database, ICache cache, ICacheItemType cacheItemType, ICacheProperties cacheProperties, ICacheRelationshipType cacheRelationshipType,
			PermissionsInternal permissions, IGetItem getItem, IErrorLookup errorLookup, ILogonUserInfo logonUserInfo, IGuidModule guid, ISessionI18nProvider sessionI18nProvider,
			IActionProcessor actionProcessor, Lazy<IApplyItem> applyItem, ISequence sequence, RevisionsInternal revisions, KeyedNameInternal keyedName,
			IVersioningDisciplineFactory versioningDisciplineFactory, IWhereClauseValidator whereClauseValidator, Lazy<IChangeTracker> changeTracker)
		{
			_database = database;
			_cache = cache;
			_cacheItemType = cacheItemType;
			_cacheProperties = cacheProperties;
			_cacheRelationshipType = cacheRelationshipType;
			_permissions = permissions;
			_getItem = getItem;
			_errorLookup = errorLookup;
			_logonUserInfo = logonUserInfo;
			_guid = guid;
			_sessionI18nProvider = sessionI18nProvider;
			_actionProcessor = actionProcessor;
			_applyItem = applyItem;
			_sequence = sequence;
			_revisions = revisions;
			_keyedName = keyedName;
			_versioningDisciplineFactory = versioningDisciplineFactory;
			_whereClauseValidator = whereClauseValidator;
			_changeTracker = changeTracker;
		}

		private InnovatorDatabase Db => _database.InnDatabase;

		/// <summary>Runs the action; its failure becomes the fault of outDom.</summary>
		private static void Answer(XmlDocument outDom, Action action)
		{
			try
			{
				action();
			}
			catch (InnovatorServerException e)
			{
				e.ToSoapFault(outDom);
			}
		}

		/// <summary>A document holding a copy of the item: what its server events take and may change.</summary>
		private static XmlDocument ItemDom(XmlElement item)
		{
			var itemDom = BaseXml.CreateNewXMLDocument();
			itemDom.AppendChild(itemDom.ImportNode(item, true));
			return itemDom;
		}

		/// <summary>
		/// The answer of a write: the items as the get engine reads them with the request's select,
		/// after the item type's onAfterGet methods as a get's, or only their type and ids when the
		/// request sends doGetItem="0".
		/// </summary>
		private void WriteAnswer(ItemTypeInfo itemType, XmlElement request, IList<string> ids, XmlDocument outDom)
		{
			if (request.GetAttribute("doGetItem") == "0" || ids.Count == 0)
			{
				XmlElement result = outDom.MakeBordersImplementation();
				foreach (string id in ids)
				{
					var item = result.AppendNewNode("Item");
					item.SetAttribute("type", itemType.Name);
					item.SetAttribute("id", id);
				}

				return;
			}

			var get = BaseXml.CreateNewXMLDocument("<Item action='get'/>").DocumentElement;
			get.SetAttribute("type", itemType.Name);
			get.SetAttribute("idlist", string.Join(",", ids));
			if (request.HasAttribute("select"))
			{
				get.SetAttribute("select", request.GetAttribute("select"));
			}

			_getItem.GetItem_Implementation(get, false, 0, 0, true, outDom);
			if (request.GetAttribute("serverEvents") != "0" && !Soap.HasNonZeroFault(outDom))
			{
				_actionProcessor.Process(new ExecuteOnXxxServerEvent(itemType, outDom, BaseXml.CreateNewXMLDocument(), "onAfterGet", EventSpecificData.None, null));
			}
		}

		/// <summary>
		/// Raises the item type's server event with the item's document, unless the item turns its
		/// events off (serverEvents="0"); true when a method ran. A fault the methods answer stops the action.
		/// </summary>
		private bool RaiseEvent(ItemTypeInfo itemType, XmlDocument itemDom, string eventName, EventSpecificData eventSpecificData, object eventData)
		{
			if (itemDom.DocumentElement.GetAttribute("serverEvents") == "0")
			{
				return false;
			}

			var outDom = BaseXml.CreateNewXMLDocument();
			bool ran = _actionProcessor.Process(new ExecuteOnXxxServerEvent(itemType, itemDom, outDom, eventName, eventSpecificData, eventData));
			if (Soap.HasNonZeroFault(outDom))
			{
				throw new InnovatorServerException(outDom);
			}

			return ran;
		}

		/// <summary>
		/// The stored rows of the items the request names by its id, idlist or where clause (none
		/// when it names none), each a column to value map.
		/// </summary>
		private List<Dictionary<string, object>> FindRows(ItemTypeInfo itemType, XmlElement item)
		{
			if (!item.HasAttribute("id") && !item.HasAttribute("idlist") && !item.HasAttribute("where"))
			{
				return new List<Dictionary<string, object>>();
			}

			var request = (XmlElement)item.CloneNode(false);
			if (request.HasAttribute("where"))
			{
				request.SetAttribute("where", _whereClauseValidator.ValidateAndEscapeWhereClause(request.GetAttribute("where")));
			}

			return ReadRows(itemType, new ItemCriteria(_errorLookup, Db.QuoteName(itemType.InstanceData) + ".[ID]", request));
		}

		private List<Dictionary<string, object>> ReadRows(ItemTypeInfo itemType, ItemCriteria criteria)
		{
			var rows = new List<Dictionary<string, object>>();
			using var rs = Db.ExecuteSelectCommand("SELECT * FROM " + Db.GetTableName(itemType) + " AS " + Db.QuoteName(itemType.InstanceData)
				+ " WHERE " + criteria.SqlClause, new InnovatorDBCommandParameterCollection(criteria));
			for (; !rs.Eof; rs.MoveNext())
			{
				var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				for (int i = 0; i < rs.FieldCount; i++)
				{
					row[rs.GetName(i)] = rs[i, null];
				}

				rows.Add(row);
			}

			return rows;
		}

		private static string Text(IDictionary<string, object> row, string column)
		{
			return row.TryGetValue(column, out object value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
		}

		private ItemNotFoundException NotFound(ItemTypeInfo itemType, XmlElement item)
		{
			return ItemNotFoundException.Create(_errorLookup, new FailedItemDetails(itemType.Name, CriteriaType.Id, item.GetAttribute("id")));
		}

		/// <summary>Refuses to change an item another user holds locked.</summary>
		private void CheckNotLockedByAnother(ItemTypeInfo itemType, IDictionary<string, object> row)
		{
			string lockedBy = Text(row, "locked_by_id");
			if (!string.IsNullOrEmpty(lockedBy) && !string.Equals(lockedBy, _logonUserInfo.ArasUserId, StringComparison.OrdinalIgnoreCase))
			{
				throw ItemIsLockedException.Create(_errorLookup, new FailedItemDetails(itemType.Name, CriteriaType.Id, Text(row, "id")));
			}
		}

		/// <summary>The properties the item type's table holds a column of.</summary>
		private IEnumerable<PropertyInfo> StoredProperties(ItemTypeInfo itemType)
		{
			return itemType.GetProperties(_cacheProperties).Where(p => p.CanBeSelectedFromDatabase && !p.IsTranslation && !p.IsExtended);
		}

		private static XmlElement PropertyElement(XmlElement item, string name)
		{
			return item.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == name && e.NamespaceURI.Length == 0);
		}

		/// <summary>
		/// The value a property element gives its column: null for is_null="1" or no text; a nested
		/// Item is applied and gives the id of the item it answers.
		/// </summary>
		private object ReadValue(PropertyInfo property, XmlElement element)
		{
			if (element.GetAttribute("is_null") == "1")
			{
				return null;
			}

			return element.SelectSingleNode("Item") is XmlElement nested ? ApplyNested(nested) : ToDbValue(property, element.InnerText);
		}

		/// <summary>
		/// The AML text as the column holds it: numbers in the invariant culture, a date in the
		/// session's time zone turned into UTC ("__now()" is now), other values as text.
		/// </summary>
		private object ToDbValue(PropertyInfo property, string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}

			try
			{
				switch (property.DataType)
				{
					case InnovatorDataType.Integer: return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
					case InnovatorDataType.Float: return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
					case InnovatorDataType.Decimal: return decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);
					case InnovatorDataType.Date:
						return text == "__now()" ? DateTime.UtcNow : I18NUtils.DateTimeConverter.ParseFromLocal(_sessionI18nProvider.GetSessionI18nContext()?.GetTimeZone(), text);
					default: return text;
				}
			}
			catch (FormatException)
			{
				throw new PropertyValueFormatException(string.Format(CultureInfo.InvariantCulture, "'{0}' is not a value of the property '{1}'.", text, property.Name));
			}
		}

		/// <summary>The values of the item's i18n elements, by the columns of their multilingual properties in their languages.</summary>
		private void ReadTranslations(ItemTypeInfo itemType, XmlElement item, IDictionary<string, object> values)
		{
			foreach (XmlElement element in item.ChildNodes.OfType<XmlElement>().Where(e => e.NamespaceURI == PropertyInfo.I18nNamespace))
			{
				if (_cacheProperties.GetPropertyInfo(itemType.Id, element.LocalName, element.GetAttribute("xml:lang")) is PropertyInfo translation && translation.IsTranslation)
				{
					values[translation.Name] = string.IsNullOrEmpty(element.InnerText) ? null : element.InnerText;
				}
			}
		}

		/// <summary>
		/// Applies a nested Item (of a property or a relationship) as the request's items are applied,
		/// a get when it has no action (by its id alone when it has one, as an item a get answered,
		/// once the actions of its relationships are applied, as a skip applies them);
		/// answers the id of its first answered item. A fault stops the action.
		/// </summary>
		private string ApplyNested(XmlElement nested)
		{
			var inDom = ItemDom(nested);
			var item = inDom.DocumentElement;
			if (!item.HasAttribute("action"))
			{
				item.SetAttribute("action", "get");
				if (item.HasAttribute("id"))
				{
					ApplyRelationships(item, item.GetAttribute("id"), null);
					item.IsEmpty = true;
					item.SetAttribute("select", "id");
				}
			}
			else if (!item.HasAttribute("doGetItem") && !string.Equals(item.GetAttribute("action"), "get", StringComparison.OrdinalIgnoreCase))
			{
				item.SetAttribute("doGetItem", "0");
			}

			var outDom = BaseXml.CreateNewXMLDocument();
			_applyItem.Value.ApplyItem(inDom, outDom);
			if (Soap.HasAnyFault(outDom))
			{
				throw new InnovatorServerException(outDom);
			}

			return (Soap.GetResultNodeFromResponse(outDom)?.SelectSingleNode("Item") as XmlElement)?.GetAttribute("id");
		}

		/// <summary>
		/// Applies the actions of the item's relationships under the source item, each with the
		/// source's id as its source_id (gets are left out). A relationship whose action is the one the
		/// add's instructions follow, and which they take, is added with the instructions they set up for it.
		/// </summary>
		private void ApplyRelationships(XmlElement item, string sourceId, AddItemInternal.AddItemImplementationAdditionalInfo instructions)
		{
			foreach (XmlElement relationship in item.SelectNodes("Relationships/Item").Cast<XmlElement>().ToList())
			{
				string action = relationship.GetAttribute("action");
				if (action.Length == 0 || string.Equals(action, "get", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}

				relationship.SetItemProperty("source_id", sourceId);
				if (instructions != null && string.Equals(action, instructions.ActionForRelationship, StringComparison.OrdinalIgnoreCase)
					&& instructions.IsRelationshipActionSupported?.Invoke(relationship) != false)
				{
					var relationshipInstructions = new AddItemInternal.AddItemImplementationAdditionalInfo();
					instructions.SetupAdditionalInfoForRelationships?.Invoke(relationshipInstructions);
					Add(relationship, relationshipInstructions);
				}
				else
				{
					ApplyNested(relationship);
				}
			}
		}

		/// <summary>Inserts a row of the values by column name.</summary>
		private void InsertRow(ItemTypeInfo itemType, IDictionary<string, object> values, Action<InnovatorDBCommandParameterCollection> addParameters = null)
		{
			var parameters = new InnovatorDBCommandParameterCollection();
			var names = values.Select(v => parameters.AddUnique("v", ParameterType(v.Value), v.Value)).ToList();
			addParameters?.Invoke(parameters);
			Db.ExecuteSQL("INSERT INTO " + Db.GetTableName(itemType) + " (" + string.Join(",", values.Keys.Select(Db.QuoteName)) + ") VALUES ("
				+ string.Join(",", names) + ")", parameters);
		}

		/// <summary>Sets the columns of the items with those ids.</summary>
		private void UpdateRows(ItemTypeInfo itemType, IList<string> ids, IDictionary<string, object> values)
		{
			var criteria = new ItemCriteria(_errorLookup, "[ID]", ids);
			var parameters = new InnovatorDBCommandParameterCollection(criteria);
			var sets = values.Select(v => Db.QuoteName(v.Key) + "=" + parameters.AddUnique("v", ParameterType(v.Value), v.Value)).ToList();
			Db.ExecuteSQL("UPDATE " + Db.GetTableName(itemType) + " SET " + string.Join(",", sets) + " WHERE " + criteria.SqlClause, parameters);
			_cache.ClearCachedItem(itemType.Name, ids.ToList());
		}

		private static InnovatorDataType ParameterType(object value)
		{
			return value switch
			{
				DateTime => InnovatorDataType.Date,
				int => InnovatorDataType.Integer,
				double => InnovatorDataType.Float,
				decimal => InnovatorDataType.Decimal,
				_ => InnovatorDataType.String,
			};
		}
	}
}
