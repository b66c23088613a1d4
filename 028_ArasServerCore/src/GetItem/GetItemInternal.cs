using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.MetaData.ItemType.Events.Default;

namespace Aras.Server.Core
{
	/// <summary>Where a select over an item type reads its rows from: its table, or what of it the user may see.</summary>
	public interface ITableStatementProvider
	{
		/// <summary>The FROM source of the item type's rows; the parameters it needs go into queryDataInfo.</summary>
		string GetTableStatement(ItemTypeInfo itemType, QueryDataInfo queryDataInfo);
	}

	/// <summary>A get's select is built and about to run: handlers may still add joins and conditions.</summary>
	public class QueryBuiltEventArgs : EventArgs
	{
		public QueryBuiltEventArgs(ItemTypeInfo itemTypeInfo, XmlElement inDom, QueryDataInfo queryDataInfo, ITableStatementProvider tableStatementProvider, bool ignorePermissions)
		{
			ItemTypeInfo = itemTypeInfo;
			InDom = inDom;
			QueryDataInfo = queryDataInfo;
			TableStatementProvider = tableStatementProvider;
			IgnorePermissions = ignorePermissions;
		}

		public ItemTypeInfo ItemTypeInfo { get; }

		/// <summary>The request's Item element.</summary>
		public XmlElement InDom { get; }

		public QueryDataInfo QueryDataInfo { get; }

		public ITableStatementProvider TableStatementProvider { get; }

		public bool IgnorePermissions { get; }
	}

	/// <summary>A get's select has run: handlers may read its rows (or stop the get by throwing).</summary>
	public class QueryExecutedEventArgs : EventArgs
	{
		public QueryExecutedEventArgs(ItemTypeInfo itemType, XmlElement inDom, InnovatorDataSet resultSet)
		{
			ItemType = itemType;
			InDom = inDom;
			ResultSet = resultSet;
		}

		public ItemTypeInfo ItemType { get; }

		/// <summary>The request's Item element.</summary>
		public XmlElement InDom { get; }

		public InnovatorDataSet ResultSet { get; }
	}

	/// <summary>
	/// The server's item reads: the AML get (select, property criteria and where, id and idlist,
	/// orderBy, paging, levels, nested relationships and item properties, keyed names, languages)
	/// read through the secured functions of the item types unless the user is Super User.
	/// </summary>
	public partial class GetItemInternal : IGetItem
	{
		public delegate void QueryBuiltDelegate(GetItemInternal sender, QueryBuiltEventArgs args);

		public delegate void QueryExecutedDelegate(GetItemInternal sender, QueryExecutedEventArgs args);

		private readonly IDatabase _database;
		private readonly ICacheItemType _cacheItemType;
		private readonly ICacheProperties _cacheProperties;
		private readonly ICacheRelationshipType _cacheRelationshipType;
		private readonly Lazy<IPermissions> _permissions;
		private readonly IXProperties _xProperties;
		private readonly II18NHelper _i18NHelper;
		private readonly ICacheI18NHelper _cacheI18NHelper;
		private readonly ISessionI18nProvider _sessionI18nProvider;
		private readonly IErrorLookup _errorLookup;
		private readonly ILogonUserInfo _logonUserInfo;
		private readonly IWhereClauseValidator _whereClauseValidator;
		private readonly IActionProcessor _actionProcessor;
		private bool _serverRequest;

		public GetItemInternal(IDatabase database, ICacheItemType cacheItemType, ICacheProperties cacheProperties, ICacheRelationshipType cacheRelationshipType,
			Lazy<IPermissions> permissions, IXProperties xProperties, II18NHelper i18NHelper, ICacheI18NHelper cacheI18NHelper, ISessionI18nProvider sessionI18nProvider, IErrorLookup errorLookup,
			ILogonUserInfo logonUserInfo, IWhereClauseValidator whereClauseValidator, IActionProcessor actionProcessor)
		{
			_database = database;
			_cacheItemType = cacheItemType;
			_cacheProperties = cacheProperties;
			_cacheRelationshipType = cacheRelationshipType;
			_permissions = permissions;
			_xProperties = xProperties;
			_i18NHelper = i18NHelper;
			_cacheI18NHelper = cacheI18NHelper;
			_sessionI18nProvider = sessionI18nProvider;
			_errorLookup = errorLookup;
			_logonUserInfo = logonUserInfo;
			_whereClauseValidator = whereClauseValidator;
			_actionProcessor = actionProcessor;
		}

		/// <summary>Raised when a get's select is built, before it runs.</summary>
		public event QueryBuiltDelegate QueryBuilt;

		/// <summary>Raised when a get's select has run, before its items are written.</summary>
		public event QueryExecutedDelegate QueryExecuted;

		/// <summary>A copy that reads property definitions from cacheProperties, with no event handlers.</summary>
		public GetItemInternal ShallowCopy(ICacheProperties cacheProperties)
		{
			return new GetItemInternal(_database, _cacheItemType, cacheProperties, _cacheRelationshipType, _permissions, _xProperties, _i18NHelper,
				_cacheI18NHelper, _sessionI18nProvider, _errorLookup, _logonUserInfo, _whereClauseValidator, _actionProcessor);
		}

		private IPermissions Permissions => _permissions.Value;

		private InnovatorDatabase Db => _database.InnDatabase;

		public void GetItem(XmlDocument inDom, XmlDocument outDom) => GetItem(inDom, outDom, true);

		/// <summary>
		/// The AML get of the server's own code (its handlers call IGetItem), whose "in" lists may
		/// hold a sub-select, or, not serverRequest, of a request the dispatcher runs for a client
		/// or a method (IApplyItem), whose "in" lists hold values.
		/// </summary>
		internal void GetItem(XmlDocument inDom, XmlDocument outDom, bool serverRequest)
		{
			bool outerRequest = _serverRequest;
			_serverRequest = serverRequest;
			try
			{
				XmlElement result = outDom.MakeBordersImplementation();
				var items = inDom.SelectNodes("//Item[not(ancestor::Item)]").Cast<XmlElement>().ToArray();
				if (items.Length == 0)
				{
					throw new InnovatorServerException(_errorLookup.Lookup("Soap_RequestItemNotFound"));
				}

				foreach (XmlElement item in items)
				{
					if (item.GetAttribute("serverEvents") == "0")
					{
						Get(item, true, 0, 0, false, result);
						continue;
					}

					// The item type's onBeforeGet methods may change the request, its onAfterGet
					// methods the items found (in the answer of this item's get).
					var itemType = _cacheItemType.GetItemType(item);
					var requestDom = BaseXml.CreateNewXMLDocument(item.OuterXml);
					_actionProcessor.Process(new ExecuteOnXxxServerEvent(itemType, requestDom, BaseXml.CreateNewXMLDocument(), "onBeforeGet", EventSpecificData.None, null));
					var itemOutDom = BaseXml.CreateNewXMLDocument();
					// The item type's onGet methods replace the get, running it through the event's BaseGetItem.
					if (!_actionProcessor.Process(new ExecuteOnXxxServerEvent(itemType, requestDom, itemOutDom, "onGet", EventSpecificData.OnGet, new GetEventArgs(this, requestDom.DocumentElement))))
					{
						Get(requestDom.DocumentElement, true, 0, 0, false, itemOutDom.MakeBordersImplementation());
					}
					_actionProcessor.Process(new ExecuteOnXxxServerEvent(itemType, itemOutDom, BaseXml.CreateNewXMLDocument(), "onAfterGet", EventSpecificData.None, null));
					// relas_only='1' answers the relationships of the items found in their place.
					foreach (XmlNode found in item.GetAttribute("relas_only") == "1"
						? itemOutDom.GetResultNodeFromResponse().SelectNodes("Item/Relationships/Item").Cast<XmlNode>().ToList()
						: itemOutDom.GetResultNodeFromResponse().ChildNodes.Cast<XmlNode>().ToList())
					{
						result.AppendChild(outDom.ImportNode(found, true));
					}

					foreach (XmlElement message in itemOutDom.SelectNodes("/*/*/Message/event"))
					{
						Soap.SetMessage(outDom, message.GetAttribute("name"), message.GetAttribute("value"));
					}
				}
			}
			catch (InnovatorServerException e)
			{
				e.ToSoapFault(outDom);
			}
			finally
			{
				_serverRequest = outerRequest;
			}
		}

		/// <summary>
		/// The getxClassAndAllDescendants action: the items (xClasses) the request gets and, at every
		/// depth, those whose parent is one of them, read as a get of their ids.
		/// </summary>
		internal void GetItemAndAllDescendants(XmlDocument inDom, XmlDocument outDom)
		{
			try
			{
				XmlElement item = inDom.GetNotNullRequestItem(_errorLookup);
				var ids = ReadIdsAndDescendants(_cacheItemType.GetItemType(item), item, IgnoresPermissions(true));
				var get = BaseXml.CreateNewXMLDocument(item.CloneNode(false).OuterXml);
				get.DocumentElement.RemoveAttribute("id");
				get.DocumentElement.RemoveAttribute("where");
				get.DocumentElement.SetAttribute("action", "get");
				get.DocumentElement.SetAttribute("idlist", string.Join(",", ids));
				GetItem(get, outDom, false);
			}
			catch (InnovatorServerException e)
			{
				e.ToSoapFault(outDom);
			}
		}

		/// <summary>The onGet event's data: the get of the (possibly adjusted) request the method replaces.</summary>
		private sealed class GetEventArgs : OnGetEventArgs
		{
			private readonly GetItemInternal _getItem;
			private readonly XmlElement _request;

			public GetEventArgs(GetItemInternal getItem, XmlElement request)
			{
				_getItem = getItem;
				_request = request;
			}

			public override void BaseGetItem(XmlDocument outDom)
			{
				try
				{
					_getItem.Get(_request, true, 0, 0, false, outDom.MakeBordersImplementation());
				}
				catch (InnovatorServerException e) when (TemporaryFlagForIR058161PreventsExceptionThrownFromGetItem)
				{
					e.ToSoapFault(outDom);
				}
			}
		}

		public XmlDocument GetItem(XmlDocument inDom)
		{
			var outDom = new XmlDocument();
			GetItem(inDom, outDom);
			return outDom;
		}

		/// <summary>The answer of the get; a fault is thrown as an exception.</summary>
		public XmlDocument GetItemWithPropertyConditions(XmlDocument inDom)
		{
			var outDom = new XmlDocument();
			Get(inDom.GetNotNullRequestItem(_errorLookup), true, 0, 0, false, outDom.MakeBordersImplementation());
			return outDom;
		}

		public XmlDocument GetItemByCriteria(string itemTypeName, CriteriaType criteriaType, string criteria, string select)
		{
			XmlDocument inDom = NewRequest(itemTypeName, select);
			if (criteriaType == CriteriaType.Id)
			{
				inDom.DocumentElement.SetAttribute("id", criteria);
			}
			else if (criteriaType == CriteriaType.Name)
			{
				inDom.DocumentElement.SetItemProperty("name", criteria);
			}
			else
			{
				inDom.DocumentElement.SetAttribute("where", criteria);
			}

			return GetItem(inDom);
		}

		public XmlDocument GetItem(ItemTypeInfo itemType, string[] idlist, string select, string orderBy, string levels, string language)
		{
			var outDom = new XmlDocument();
			FillItem(itemType, idlist, select, orderBy, levels, language, null, outDom);
			return outDom;
		}

		public void FillItem(ItemTypeInfo itemType, IList<string> idlist, string select, string orderBy, string levels, string language, string serverEvents, XmlDocument outDom)
		{
			XmlDocument inDom = NewRequest(itemType.Name, select);
			SetIfGiven(inDom.DocumentElement, "idlist", string.Join(",", idlist));
			SetIfGiven(inDom.DocumentElement, "orderBy", orderBy);
			SetIfGiven(inDom.DocumentElement, "levels", levels);
			SetIfGiven(inDom.DocumentElement, "language", language);
			SetIfGiven(inDom.DocumentElement, "serverEvents", serverEvents);
			GetItem(inDom, outDom);
		}

		public void GetSingleItem(string itemTypeName, string id, string select, XmlDocument outDom)
		{
			XmlDocument inDom = NewRequest(itemTypeName, select);
			inDom.DocumentElement.SetAttribute("id", id);
			GetItem(inDom, outDom);
		}

		/// <summary>
		/// The get of the Item element into outDom, levels deep unless it names its own levels, at
		/// most maxRecords items (none or less than 1: no limit); resultOnly leaves out the paging
		/// message. A fault goes into outDom.
		/// </summary>
		public void GetItem_Implementation(XmlElement item, bool checkPermissions, int levels, int maxRecords, bool resultOnly, XmlDocument outDom)
		{
			try
			{
				Get(item, checkPermissions, levels, maxRecords, resultOnly, outDom.MakeBordersImplementation());
			}
			catch (InnovatorServerException e)
			{
				e.ToSoapFault(outDom);
			}
		}

		public IInnovatorDataSet GetItemInfoFromDatabaseById(ItemTypeInfo itemType, IEnumerable<string> properties, string id)
		{
			return GetItemInfoFromDatabase(itemType, properties, new ItemCriteria(_errorLookup, "[ID]", id));
		}

		public IInnovatorDataSet GetItemInfoFromDatabase(ItemTypeInfo itemType, IEnumerable<string> properties, ItemCriteria criteria)
		{
			return GetItemInfo(itemType, properties, criteria, true);
		}

		public IInnovatorDataSet GetItemInfoFromDatabaseWithPermissionsCheck(ItemTypeInfo itemType, IEnumerable<string> properties, ItemCriteria criteria)
		{
			return GetItemInfo(itemType, properties, criteria, IgnoresPermissions(true));
		}

		public QueryDataInfo GetSelectSql(ItemTypeInfo itemType, XmlElement item, bool ignorePermissions, bool countOnly, string permissionType)
		{
			var request = new GetRequest(this, itemType, item, ignorePermissions || IgnoresPermissions(true), 0, 0);
			var queryDataInfo = BuildQuery(request, permissionType, null);
			string sql = ComposeSelect(queryDataInfo, countOnly, request);
			queryDataInfo.FromTables.Clear().Append(sql);
			return queryDataInfo;
		}

		/// <summary>Whether the reads go to the tables themselves: unchecked, or by a Super User.</summary>
		private bool IgnoresPermissions(bool checkPermissions)
		{
			return !checkPermissions || Permissions.CurrentSecurityPermissions.UserHasRootIdentity();
		}

		private IInnovatorDataSet GetItemInfo(ItemTypeInfo itemType, IEnumerable<string> properties, ItemCriteria criteria, bool ignorePermissions)
		{
			var queryDataInfo = new QueryDataInfo(itemType, new List<SelectedColumnInfo>());
			string table = new TableStatementProvider(this, ignorePermissions, "can_get").GetTableStatement(itemType, queryDataInfo);
			queryDataInfo.DbCommandParameters.Add(criteria);
			string columns = string.Join(",", properties.Select(Db.QuoteName));
			return Db.ExecuteSelectCommand("SELECT " + columns + " FROM " + table + " AS " + Db.QuoteName(itemType.InstanceData)
				+ " WHERE " + criteria.SqlClause, queryDataInfo.DbCommandParameters);
		}

		private static XmlDocument NewRequest(string itemTypeName, string select)
		{
			var inDom = new XmlDocument();
			var item = (XmlElement)inDom.AppendChild(inDom.CreateElement("Item"));
			item.SetAttribute("type", itemTypeName);
			item.SetAttribute("action", "get");
			SetIfGiven(item, "select", select);
			return inDom;
		}

		private static void SetIfGiven(XmlElement item, string name, string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				item.SetAttribute(name, value);
			}
		}

		/// <summary>
		/// Runs the get of the request item and appends its items to result; none found is the
		/// "no items" fault, unless only their count was asked for.
		/// </summary>
		private void Get(XmlElement item, bool checkPermissions, int levels, int maxRecords, bool resultOnly, XmlElement result)
		{
			var request = new GetRequest(this, _cacheItemType.GetItemType(item), item, IgnoresPermissions(checkPermissions), levels, maxRecords);
			var items = Run(request, result.OwnerDocument, null, out int itemMax);
			if (request.ReturnMode == "countOnly")
			{
				Soap.SetMessage(result.OwnerDocument, "itemmax", itemMax.ToString(CultureInfo.InvariantCulture));
				return;
			}

			if (items.Count == 0)
			{
				throw ItemNotFoundException.Create(_errorLookup, new FailedItemDetails(request.ItemType.Name, CriteriaType.Id, item.GetAttribute("id")));
			}

			foreach (FoundItem found in items)
			{
				result.AppendChild(found.Element);
			}

			if (request.IsPaged && !resultOnly)
			{
				Soap.SetMessage(result.OwnerDocument, "pagemax", items[0].Element.GetAttribute("pagemax"));
				Soap.SetMessage(result.OwnerDocument, "itemmax", items[0].Element.GetAttribute("itemmax"));
			}
		}

		/// <summary>The table statements of a get: the secured function of each item type unless permissions are ignored.</summary>
		private sealed class TableStatementProvider : ITableStatementProvider
		{
			private readonly GetItemInternal _owner;
			private readonly bool _ignorePermissions;
			private readonly string _permissionType;

			public TableStatementProvider(GetItemInternal owner, bool ignorePermissions, string permissionType)
			{
				_owner = owner;
				_ignorePermissions = ignorePermissions;
				_permissionType = permissionType;
			}

			public string GetTableStatement(ItemTypeInfo itemType, QueryDataInfo queryDataInfo)
			{
				if (_ignorePermissions)
				{
					return _owner.Db.GetTableName(itemType);
				}

				queryDataInfo.AddSecuredFunctionParameters(_owner.Permissions.CurrentSecurityPermissions, _owner._logonUserInfo.ArasUserId);
				return _owner.Permissions.GetSecuredFunctionClauseForItemType(_permissionType, itemType, queryDataInfo);
			}
		}
	}
}
