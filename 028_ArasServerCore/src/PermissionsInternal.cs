/*
 * Answers permission questions for the current user and changes which permission items point to.
 * Every read goes through the private GetPermissionsEx: super users get every id granted,
 * "can_add" on a relationship that follows its source's access becomes "can_update" on the source
 * item, other add checks ask the item type, and the remaining types run the item type's select SQL
 * filtered by the permission and see which ids come back. The SOAP handlers parse the request
 * item, call these helpers or run SQL through the transaction manager's database, then write the
 * response DOM. Writes set permission_id in the instance tables, clear cached copies of the items,
 * and either cascade into source-access relationships or delete private permissions that nothing
 * else references. The current user's identities always come from CurrentSecurityPermissions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.VisualBasic.CompilerServices;

using Aras.Server.Core.Abstractions.Internal;

using Microsoft.Extensions.Logging;

namespace Aras.Server.Core
{
  /// <summary>
  /// Keeps no mutable state of its own: every field is readonly and set once in the constructor, so
  /// each result depends only on the injected caches, the database and the current user's security
  /// context.
  /// </summary>
  internal class PermissionsInternal : IPermissions
  {
    public AccessControl.IItemTypePermissionFactory ItemTypePermissionFactory { get; }

    public AccessControl.IItemTypePermissionController ItemTypePermissionController { get; }

    /// <summary>
    /// Supplies the current user's identity list and the root, admin and super-user tests that
    /// every check in this class relies on.
    /// </summary>
    public ISecurityPermissions CurrentSecurityPermissions { get; }

    /// <summary>
    /// Only stores its dependencies; nothing is queried here, and the get and delete services stay
    /// unresolved until first used.
    /// </summary>
    public PermissionsInternal(ICache cache, ICacheItemType cacheItemType, ICachePermissions cachePermissions, ICacheRelationshipType cacheRelationshipType, ICacheIdentity cacheIdentity, ICacheLifecycle cacheLifecycle, IErrorLookup errorLookup, IInnovatorContext context, Microsoft.Extensions.Logging.ILogger<PermissionsInternal> logger, ILogonUserInfo logonUserInfo, Lazy<IGetItem> getItem, IPasswordHashAlgorithmProvider passwordHashAlgorithmProvider, Lazy<IDelete> deleteItem, DBClasses.Interfaces.ITransactionManager transactionManager, ISessionI18nProvider sessionI18NProvider, ISecurityPermissions securityPermissions, AccessControl.IItemTypePermissionFactory itemTypePermissionFactory, AccessControl.IItemTypePermissionController itemTypePermissionController, PermissionsImplementation.GetUsersWithAccessToItems.Query getUsersWithAccessToItemsQueryAccessor, Aras.Server.Core.SoapActions.ISoapActionNameTransformer soapActionNameTransformer)
    {
      _cache = cache;
      _cacheItemType = cacheItemType;
      _cachePermissions = cachePermissions;
      _cacheRelationshipType = cacheRelationshipType;
      _cacheLifecycle = cacheLifecycle;
      _errorLookup = errorLookup;
      _lazyDeleteItem = deleteItem;
      _context = context;
      _logger = logger;
      _logonUserInfo = logonUserInfo;
      _lazyGetItem = getItem;
      _passwordHashAlgorithmProvider = passwordHashAlgorithmProvider;
      _transactionManager = transactionManager;
      _sessionI18NProvider = sessionI18NProvider;
      _cacheIdentity = cacheIdentity;
      CurrentSecurityPermissions = securityPermissions;
      ItemTypePermissionFactory = itemTypePermissionFactory;
      ItemTypePermissionController = itemTypePermissionController;
      _getUsersWithAccessToItemsQuery = getUsersWithAccessToItemsQueryAccessor;
      _soapActionNameTransformer = soapActionNameTransformer;
    }

    private readonly ICache _cache;

    private readonly ICacheItemType _cacheItemType;

    private readonly ICachePermissions _cachePermissions;

    private readonly ICacheRelationshipType _cacheRelationshipType;

    private readonly IErrorLookup _errorLookup;

    private readonly IInnovatorContext _context;

    private readonly Microsoft.Extensions.Logging.ILogger<PermissionsInternal> _logger;

    private readonly ILogonUserInfo _logonUserInfo;

    // The AML engine's get and delete are resolved when first used: the logon (ValidateUser,
    // GetIdentityList) uses neither.
    private readonly Lazy<IGetItem> _lazyGetItem;

    /// <summary>
    /// Reading this property creates the get service on first access; every later read returns that
    /// same instance.
    /// </summary>
    private IGetItem _getItem => _lazyGetItem.Value;

    private readonly IPasswordHashAlgorithmProvider _passwordHashAlgorithmProvider;

    private readonly Lazy<IDelete> _lazyDeleteItem;

    /// <summary>
    /// Same deferred resolution as the get service, used only by the code paths that delete
    /// Permission items.
    /// </summary>
    private IDelete _deleteItem => _lazyDeleteItem.Value;

    private readonly ICacheLifecycle _cacheLifecycle;

    private readonly DBClasses.Interfaces.ITransactionManager _transactionManager;

    private readonly ISessionI18nProvider _sessionI18NProvider;

    private readonly ICacheIdentity _cacheIdentity;

    private readonly PermissionsImplementation.GetUsersWithAccessToItems.Query _getUsersWithAccessToItemsQuery;

    private readonly SoapActions.ISoapActionNameTransformer _soapActionNameTransformer;

    /// <summary>
    /// Builds the SQL call to the secured function for the item type's table and adds one text
    /// parameter to queryDataInfo, so callers must splice the returned text into the same query
    /// whose parameters they passed.
    /// </summary>
    public string GetSecuredFunctionClauseForItemType(string permType, ItemTypeInfo itemType, QueryDataInfo queryDataInfo)
    {
      // Suffixing the current parameter count keeps names unique when one query asks several
      // times; with 3 parameters already present the name is "@perms_having_can_get3".
      string databaseParameterName = "@perms_having_can_get" + queryDataInfo.DbCommandParameters.Count.ToString();
      var extPerm = _cachePermissions.GetAllowedPermissionsList(itemType.Id);
      // An empty or unrecognised permType still yields an allowed list, computed for Get.
      if (!PermissionsImplementation.PermissionTypeConvert.TryParse(permType, out var permTypeEnum))
      {
        permTypeEnum = PermissionType.Get;
      }
      // Ids of the item type's allowed permissions that grant this permission type to the current
      // security context.
      var rs = extPerm.GetAllowingPermissions(permTypeEnum, CurrentSecurityPermissions);
      if (rs.Count > 0)
      {
        // The ids travel as one comma-joined text value, for example "A,B,C".
        queryDataInfo.DbCommandParameters.Add(databaseParameterName, InnovatorDataType.Text, string.Join(",", rs));
      }
      else
      {
        // The parameter is always added, even when nothing allows access, so the placeholder in
        // the template is always bound.
        queryDataInfo.DbCommandParameters.Add(databaseParameterName, InnovatorDataType.Text, string.Empty);
      }
      // The template's placeholders {0} to {5} are filled below in a fixed order; the table name
      // is already inside it.
      string securedFunctionText = PermissionsInternalExtension.GetSecuredFunctionTemplate(_transactionManager.InnovatorDatabase.GetTableName(itemType.InstanceData));
      if (string.IsNullOrEmpty(permType))
      {
        // Without a requested type, relationships that follow source access are filtered by the
        // can_get parameter, and every other item type by can_discover.
        permType = itemType.IsRelationshipAndUseSrcAccess ? queryDataInfo.DbParamNmCanGet : queryDataInfo.DbParamNmCanDiscover;
      }
      else
      {
        // A value starting with "@" is passed through as a parameter reference; anything else
        // becomes a quoted literal, so "can_update" turns into "'can_update'".
        permType = permType.StartsWith("@", StringComparison.Ordinal) ? permType : "'" + permType + "'";
      }
      // The order here must match the template: permission, identity list, identity list id, user
      // id, allowed-permission parameter, environment attributes.
      securedFunctionText = string.Format(System.Globalization.CultureInfo.InvariantCulture, securedFunctionText,
        permType, queryDataInfo.DbParamNmCurIdentityList,
        queryDataInfo.DbParamNmCurIdentityListId,
        queryDataInfo.DbParamNmCurUserId, databaseParameterName,
        queryDataInfo.DbParamNmEnvironmentAttributes);
      return securedFunctionText;
    }

    public void GetPermissions(System.Xml.XmlDocument inDom, System.Xml.XmlDocument outDom)
    {
      // Checks with the logged-on user's identities; the overload below takes any identity list.
      GetPermissions(inDom, outDom, CurrentSecurityPermissions.CurrentUserIdentitiesList);
    }

    /// <summary>
    /// Checks the requested access types for the item.
    /// 'can_add' cannot be combined with idlist.
    /// In case of idlist, the result is
    /// &lt;item id="8fc5bd738dab4efe9159b1fa56a3abb9"&gt;&lt;can_get&gt;0&lt;/can_get&gt;&lt;can_discover&gt;0&lt;/can_discover&gt;&lt;can_move&gt;0&lt;/can_move&gt;&lt;can_update&gt;1&lt;/can_update&gt;&lt;/item&gt;&lt;item id="55cd478eeb6d481b9554b4049d7617c6"&gt;&lt;can_get&gt;0&lt;/can_get&gt;&lt;can_discover&gt;0&lt;/can_discover&gt;&lt;can_move&gt;0&lt;/can_move&gt;&lt;can_update&gt;1&lt;/can_update&gt;&lt;/item&gt;
    /// .
    /// </summary>
    /// <param name="inDom"></param>
    /// <param name="outDom"></param>
    /// <param name="identityList"></param>
    internal void GetPermissions(System.Xml.XmlDocument inDom, System.Xml.XmlDocument outDom, IReadOnlyCollection<string> identityList)
    {
      // The request item carries either an "idlist" (many ids, answered per id and type) or an
      // "id" (one item, answered with a single 1 or 0).
      var item = Soap.GetNotNullRequestItem(inDom, _errorLookup);
      string idList = item.GetAttribute("idlist");
      if (!string.IsNullOrEmpty(idList))
      {
        // The id list is validated and parsed first, and every answer below is keyed by these ids.
        string[] ids = GuidModuleInternal.GetValidIdListAsIEnumerable(idList, true).ToArray();
        // Access types are pipe-separated, for example "can_get|can_update", and each one is
        // checked separately.
        string[] accessTypes = item.GetAttribute("access_type").Split('|');

        // Outer key is the item id and inner key is the access type exactly as requested, so the
        // response element names repeat the request's spelling.
        var permissionResultByIdAndType = new Dictionary<string, Dictionary<string, bool>>();
        foreach (string currAccessType in accessTypes)
        {
          PermissionType permType = PermissionsInternalExtension.StringToPermissionType(currAccessType);
          // Add is refused here because an add check has no existing ids to test; the single-id
          // path handles it.
          if (permType == PermissionType.Add)
          {
            throw new ArgumentException("'can_add' access_type and 'idlist' cannot be passed at the same time. Use 'id' instead of 'idlist'.");
          }

          ItemTypeInfo itemTypeInfo = _cacheItemType.GetItemType(item);
          // One query per access type covers all ids at once, so the number of queries grows with
          // the number of types, not the number of ids.
          Dictionary<string, int> result = GetPermissionsEx(itemTypeInfo, (string)null, ids, identityList,
                permType, null);
          foreach (string id in ids)
          {
            if (!permissionResultByIdAndType.TryGetValue(id, out Dictionary<string, bool> permissionResultByType))
            {
              permissionResultByType = new Dictionary<string, bool>();
              permissionResultByIdAndType[id] = permissionResultByType;
            }
            // An id missing from the result or mapped to 0 is reported as denied.
            permissionResultByType[currAccessType] = result.TryGetValue(id, out int perm) && perm != 0;
          }
        }

        var soapResponseBuilder = new System.Text.StringBuilder();
        foreach (var kv in permissionResultByIdAndType)
        {
          // The response XML is built as text, one Item element per id with one child per access
          // type; for example two types give <Item
          // id="X"><can_get>1</can_get><can_update>0</can_update></Item>.
          soapResponseBuilder.Append(System.Globalization.CultureInfo.InvariantCulture, $"<Item id=\"{kv.Key}\">");
          foreach (var kv2 in kv.Value)
          {
            soapResponseBuilder.Append(System.Globalization.CultureInfo.InvariantCulture, $"<{kv2.Key}>{(kv2.Value ? "1" : "0")}</{kv2.Key}>");
          }
          soapResponseBuilder.Append("</Item>");
        }
        // The assembled fragment replaces the contents of the response body element.
        Soap.MakeBordersImplementation(outDom).InnerXml = soapResponseBuilder.ToString();
      }
      else
      {
        // The single-id answer is "1" only when every requested access type passes.
        Soap.MakeResponseMessage(
          outDom,
          HasPermissionsForClient(item) ? "1" : "0",
          _context.GetDecodedHeader("SOAPACTION"),
          _soapActionNameTransformer);
      }
    }

    /// <summary>
    /// Returns false at the first access type that fails, so later types in the list are not
    /// checked.
    /// </summary>
    private bool HasPermissionsForClient(System.Xml.XmlElement item)
    {
      // An empty id fails here through the error lookup before any permission is checked.
      string id = XmlItem.GetNotEmptyId(item, _errorLookup);

      string[] accessTypes = item.GetAttribute("access_type").Split('|');
      foreach (string currAccessType in accessTypes)
      {
        PermissionType permType = PermissionsInternalExtension.StringToPermissionType(currAccessType);
        // For add, the request id is read as an item type id; for every other type the item type
        // comes from the request item itself.
        ItemTypeInfo itemTypeInfo = permType == PermissionType.Add
          ? (_cacheItemType.GetItemType(CriteriaType.Id, id))
          : _cacheItemType.GetItemType(item);

        bool hasPermissions = false;
        if (permType == PermissionType.Add)
        {
          // Add on a relationship that follows source access stays false here, because no source
          // information is available and the add path would throw without it.
          if (!itemTypeInfo.IsRelationshipAndUseSrcAccess)
          {
            string classification = XmlItem.GetItemProperty(item, "classification");
            // A single empty id stands for the item that does not exist yet; the classification
            // from the request picks which add rules apply.
            hasPermissions = HasPermissions(itemTypeInfo, classification, new string[] { string.Empty },
              permType, null);
          }
        }
        else
        {
          // Other types test the one existing id with the current user's identities.
          hasPermissions = HasPermissions(itemTypeInfo, new string[] { id }, permType);
        }

        if (!hasPermissions) return false;
      }

      return true;
    }

    public void GetIdentityList(System.Xml.XmlDocument itemDom, System.Xml.XmlDocument responseDom)
    {
      // The response body text is the current user's identity ids joined by commas.
      Soap.MakeBordersImplementation(responseDom).InnerText = string.Join(",", CurrentSecurityPermissions.CurrentUserIdentitiesList.ToArray());
    }

    /// <summary>
    /// 'itemsave.resetItemAccessDOM' - sets permission to default
    /// </summary>
    /// <param name="itemDom"></param>
    /// <param name="responseDom"></param>
    public void ResetItemAccess(System.Xml.XmlDocument itemDom, System.Xml.XmlDocument responseDom)
    {
      // Resets one item to its item type's default permission and then deletes the old permission
      // if it was private.
      System.Xml.XmlElement item = Soap.GetNotNullRequestItem(itemDom, _errorLookup);
      ItemTypeInfo itemType = _cacheItemType.GetItemType(item);

      string itemId = XmlItem.GetNotEmptyId(item, _errorLookup);
      string itemType_name = itemType.Name;
      string itemType_defPerm = itemType.DefaultPermissionId;
      string tableName = _transactionManager.InnovatorDatabase.GetTableName(itemType.InstanceData);

      // The old permission id must be read before the UPDATE below; reading it afterwards would
      // return the default instead.
      string currentPermissionId = GetItemPermissionId(itemType, itemId);

      // Only the table name is concatenated; the permission and item ids are bound as parameters.
      string sql = "UPDATE " + tableName + "\r\n" + "SET    permission_id = @permission_id " + "\r\n" + "WHERE  id = @id ";
      InnovatorDBCommandParameterCollection parameters = new InnovatorDBCommandParameterCollection()
  {
        { "@permission_id", InnovatorDataType.Id, itemType_defPerm }, { "@id", InnovatorDataType.Id, itemId },
      };

      _transactionManager.InnovatorDatabase.ExecuteSQL(sql, parameters);

      // Dropping the cached copy makes later reads see the new permission id instead of the cached
      // one.
      _cache.ClearCachedItemById(itemType_name, itemId);

      // An item with no row or no permission returns an empty id, so no deletion is attempted.
      if (!string.IsNullOrEmpty(currentPermissionId))
      {
        // remove private permission of item
        this.RemovePrivatePermissionInternal(currentPermissionId, responseDom);
        // A fault written by the removal is left in the response rather than overwritten by "ok".
        if (Soap.HasAnyFault(responseDom)) return;
      }

      Soap.MakeResponseMessage(responseDom, "ok", _context.GetDecodedHeader("SOAPACTION"), _soapActionNameTransformer);
    }

    /// <smvSummary>
    /// Gets current permission id for item.
    /// </smvSummary>
    /// <smvParam name="itemType">Type of item to get permission id for</smvParam>
    /// <smvParam name="itemId">Id of item to get permission id for</smvParam>
    /// <smvReturns>Current permission id of item</smvReturns>
    public string GetItemPermissionId(ItemTypeInfo itemType, string itemId)
    {
      // Reads the permission_id column straight from the item type's instance table, bypassing the
      // item cache.
      var sql = "SELECT permission_id \r\n" +
                "FROM   " + _transactionManager.InnovatorDatabase.GetTableName(itemType.InstanceData) + "\r\n" +
                "WHERE  id = @id ";
      InnovatorDBCommandParameterCollection parameters = new InnovatorDBCommandParameterCollection();
      parameters.Add("@id", InnovatorDataType.Id, itemId);
      var ids = _transactionManager.InnovatorDatabase.ExecuteSelectCommand(sql, parameters);
      // No matching row yields an empty string, which ResetItemAccess reads as "nothing to
      // remove".
      if (!ids.Eof)
      {
        return ids.GetValue<string>(0);
      }
      else
      {
        return string.Empty;
      }
    }

    /// <smvSummary>
    /// Check if permission is private.
    /// </smvSummary>
    /// <smvParam name="permissionId">Id of permission</smvParam>
    /// <smvReturns>True if permission is private, False - if not</smvReturns>
    private bool IsPermissionPrivate(string permissionId)
    {
      // Looks up the is_private flag on the Permission table row for this id.
      var sql = "SELECT is_private \r\n" +
                "FROM   " + _transactionManager.InnovatorDatabase.GetTableName("Permission") + "\r\n" +
                "WHERE  id = @id ";
      InnovatorDBCommandParameterCollection parameters = new InnovatorDBCommandParameterCollection();
      parameters.Add("@id", InnovatorDataType.Id, permissionId);
      var ids = _transactionManager.InnovatorDatabase.ExecuteSelectCommand(sql, parameters);
      // A missing row counts as not private; otherwise the flag is converted to bool with the
      // Visual Basic conversion rules.
      return !ids.Eof && Conversions.ToBoolean(ids["is_private", false]);
    }

    /// <smvSummary>
    /// Deletes the permission if it is private.
    /// </smvSummary>
    /// <smvParam name="permissionId">Id of permission to delete</smvParam>
    /// <smvParam name="responseDom">XML response DOM to deliver soap response message</smvParam>
    public void RemovePrivatePermissionInternal(string permissionId, System.Xml.XmlDocument responseDom)
    {
      // Do not delete non-private permission
      if (!IsPermissionPrivate(permissionId))
      {
        // A shared permission is left alone and the caller still receives "ok".
        Soap.MakeResponseMessage(responseDom, "ok", _context.GetDecodedHeader("SOAPACTION"), _soapActionNameTransformer);
        return;
      }

      // A private permission is deleted as a Permission item; no check is made here for other
      // references to it.
      _deleteItem.DeleteItem("Permission", new string[] { permissionId });
      Soap.MakeResponseMessage(responseDom, "ok", _context.GetDecodedHeader("SOAPACTION"), _soapActionNameTransformer);
    }

    /// <summary>
    /// Returns true as soon as any row refers to the permission: first allowed_permission links
    /// (unless onlyPermissionId), then the permission_id column of every item type's table except
    /// the names in skipItemTypes, ignoring rows whose id is in skipIds.
    /// </summary>
    private bool IsPermissionUsed(string permissionId, bool onlyPermissionId, IList<string> skipIds, IList<string> skipItemTypes)
    {
      var innovatorDb = _transactionManager.InnovatorDatabase;
      // "SELECT @int_1" with no table returns one row only when the WHERE clause holds, so Eof on
      // the result means "not used".
      string sqlTop1 = "SELECT @int_1 " + innovatorDb.sqlSelectFromNothing();
      string sqlExec;
      var idList = new InnovatorDBCommandParameterCollection();

      // With onlyPermissionId set, links from allowed_permission are not counted, only direct
      // permission_id references.
      if (!onlyPermissionId)
      {
        sqlExec = sqlTop1 + "WHERE EXISTS(SELECT id FROM " + innovatorDb.GetTableName("allowed_permission") + " WHERE related_id=@id)";
        idList.Add("@id", InnovatorDataType.Id, permissionId);
        idList.Add("@int_1", InnovatorDataType.Integer, 1);

        var ex = innovatorDb.ExecuteSelectCommand(sqlExec, idList);

        if (!ex.Eof)
        {
          return true;
        }
      }
      // The parameter collection is reused, so it is emptied before each new statement.
      idList.Clear();

      if (skipItemTypes.Count < 1)
      {
        sqlExec = "SELECT [INSTANCE_DATA] FROM " + innovatorDb.GetTableName("itemtype");
      }
      else
      {
        // Each skipped type name gets its own parameter; two names give "NOT IN (@skip_ItemType0,
        // @skip_ItemType1)" after the trailing ", " is cut.
        sqlExec = "SELECT [INSTANCE_DATA] FROM " + innovatorDb.GetTableName("itemtype") + " WHERE [NAME] NOT IN (";
        for (int j = 0; j < skipItemTypes.Count; j++)
        {
          string item = "@skip_ItemType" + j.ToString();
          sqlExec = sqlExec + item + ", ";
          idList.Add(item, InnovatorDataType.String, skipItemTypes[j]);
        }
        sqlExec = sqlExec.Substring(0, sqlExec.Length - 2) + ")";
      }
      idList.Add("@imp_type1", InnovatorDataType.String, "table");
      idList.Add("@imp_type2", InnovatorDataType.String, "polymorphic");
      var j1 = innovatorDb.ExecuteSelectCommand(sqlExec, idList);

      // The table EXISTS tests are OR-ed into this statement and sent in batches rather than one
      // query per table.
      sqlExec = sqlTop1 + "WHERE ";
      int i = 0;
      idList.Clear();

      // These parameters are bound once and shared by every batch, since each EXISTS clause refers
      // to the same names.
      idList.Add("@id", InnovatorDataType.Id, permissionId);
      idList.Add("@int_1", InnovatorDataType.Integer, 1);
      for (int j = 0; j < skipIds.Count; j++)
      {
        idList.Add("@skip_id" + j.ToString(), InnovatorDataType.Id, skipIds[j]);
      }

      while (!j1.Eof)
      {
        // After 256 clauses the batch runs; cutting the last 4 characters removes the dangling "
        // OR ".
        if (i > 255)
        {
          if (!innovatorDb.ExecuteSelectCommand(sqlExec.Substring(0, sqlExec.Length - 4), idList).Eof)
          {
            return true;
          }
          else
          {
            // The continue skips MoveNext, so the table that triggered the flush becomes the first
            // clause of the next batch.
            sqlExec = sqlTop1 + "WHERE "; i = 0;
            continue;
          }
        }
        else
        {
          string sq;
          if (skipIds.Count < 1)
          {
            // Without skipped ids each table is tested only for rows whose permission_id matches.
            sq = "EXISTS(SELECT [ID] FROM " + innovatorDb.GetTableName(j1.GetValue<string>(0)) + " WHERE [permission_id]=@id ) OR ";
          }
          else
          {
            // With skipped ids, rows whose id is listed do not count, so callers can ignore the
            // items they are changing.
            sq = "EXISTS(SELECT [ID] FROM " + innovatorDb.GetTableName(j1.GetValue<string>(0)) + " WHERE [PERMISSION_ID]=@id AND [ID] NOT IN (";

            for (int j = 0; j < skipIds.Count; j++)
            {
              sq = sq + "@skip_id" + j.ToString() + ", ";
            }
            // Trims the last ", " and closes both the IN list and the EXISTS, e.g. "... NOT IN
            // (@skip_id0, @skip_id1)) OR ".
            sq = sq.Substring(0, sq.Length - 2) + ")) OR ";
          }
          sqlExec += sq;
          i++;
        }
        j1.MoveNext();
      }
      // Runs whatever is left after the last full batch.
      return !innovatorDb.ExecuteSelectCommand(sqlExec.Substring(0, sqlExec.Length - 4), idList).Eof;
    }

    public void ResetAllItemsAccess(System.Xml.XmlDocument itemDom, System.Xml.XmlDocument responseDom)
    {
      // Moves every item of the request's item type off non-default permissions that nothing else
      // uses, then deletes those permissions.
      System.Xml.XmlElement item = Soap.GetNotNullRequestItem(itemDom, _errorLookup);
      ItemTypeInfo itemType = _cacheItemType.GetItemType(item);
      string itemType_Name = itemType.Name;
      string itemType_defPerm = itemType.DefaultPermissionId;
      string instanceDataName = itemType.InstanceData;

      InnovatorDatabase innovatorDb = _transactionManager.InnovatorDatabase;
      string tblName = innovatorDb.GetTableName(instanceDataName);
      string tblNamePermission = innovatorDb.GetTableName("permission");
      InnovatorDBCommandParameterCollection parameters = new InnovatorDBCommandParameterCollection();

      // The join keeps only items whose permission row exists; the filter below also drops items
      // already on the default.
      string sql = $" SELECT {tblName}.id FROM {tblName}, {tblNamePermission} WHERE {tblNamePermission}.id = {tblName}.permission_id ";
      // With no default permission, every item with an existing permission is collected, only for
      // clearing the cache.
      if (itemType_defPerm != null)
      {
        sql = sql + " AND " + tblName + ".permission_id != @id";
        parameters.Add("@id", InnovatorDataType.Id, itemType_defPerm);
      }
      // Collected as one comma list; it drives only the cache clearing at the end.
      string itemIds = string.Empty;
      var ids = innovatorDb.ExecuteSelectCommand(sql, parameters);
      while (!ids.Eof)
      {
        if (string.IsNullOrEmpty(itemIds))
        {
          itemIds = ids.GetValue<string>(0);
        }
        else
        {
          itemIds = itemIds + "," + ids.GetValue<string>(0);
        }
        ids.MoveNext();
      }

      // Each distinct non-default permission is then checked once, not once per item.
      sql = $"SELECT DISTINCT {tblName}.permission_id FROM {tblName}, {tblNamePermission} WHERE {tblNamePermission}.id = {tblName}.permission_id";
      parameters.Clear();
      if (itemType_defPerm != null)
      {
        sql = sql + " AND " + tblName + ".permission_id != @id";
        parameters.Add("@id", InnovatorDataType.Id, itemType_defPerm);
      }
      ids = innovatorDb.ExecuteSelectCommand(sql, parameters);
      while (!ids.Eof)
      {
        string PermId = ids.GetValue<string>(0);
        // This type's own table is left out of the usage search, since its items are the ones
        // being reset.
        IList<string> skipItemTypes = new List<string>(1) { itemType_Name };
        // Example: items A and B on P1 (used nowhere else) and C on P2 (also used by another type
        // or in allowed_permission): A and B move to the default and P1 is deleted, while C keeps
        // P2.
        if (!IsPermissionUsed(PermId, false, new List<string>(0), skipItemTypes) && !string.IsNullOrEmpty(itemType_defPerm))
        {
          parameters.Clear();
          // Moves every item of this type that holds the unused permission to the default before
          // that permission is deleted.
          sql = "UPDATE " + innovatorDb.GetTableName(instanceDataName) + " SET permission_id=@permission_id WHERE permission_id=@permission_id_def";
          parameters.Add("@permission_id", InnovatorDataType.Id, itemType_defPerm);
          parameters.Add("@permission_id_def", InnovatorDataType.Id, PermId);

          innovatorDb.ExecuteSQL(sql, parameters);

          _deleteItem.DeleteItem("Permission", new string[] { PermId });
        }
        ids.MoveNext();
      }

      // Clear up cache
      var idsForClearByName = itemIds.Split(',');
      // Clears every id the first query returned, whether or not its permission was changed.
      foreach (string idForClearByName in idsForClearByName)
      {
        _cache.ClearCachedItemById(itemType_Name, idForClearByName);
      }

      Soap.MakeResponseMessage(responseDom, "ok", _context.GetDecodedHeader("SOAPACTION"), _soapActionNameTransformer);
    }

    /// <smvSummary>
    /// 'Auth.ValidateUser' method - is used to fill session objects initial data, which will be shown to user by UI
    /// </smvSummary>
    /// <smvParam name="validateDom">Incoming validate XML message</smvParam>
    /// <smvParam name="responseDom">XML response DOM to deliver soap response cointaing user's data</smvParam>
    public void ValidateUser(System.Xml.XmlDocument validateDom, System.Xml.XmlDocument responseDom)
    {
      // Checked up front because every element below is written into responseDom.
      if (responseDom == null)
      {
        throw new ArgumentNullException("responseDom");
      }
      // The response id element is created first; the other user details are added as its siblings
      // under its parent.
      System.Xml.XmlNode responseElemResult = Soap.MakeResponseId(responseDom, _logonUserInfo.ArasUserId).ParentNode;
      // Root or admin identities are reported as "admin"; everyone else is "user".
      responseElemResult.AppendChild(responseDom.CreateElement("user_type")).InnerText = CurrentSecurityPermissions.UserHasRootOrAdminIdentity() ? "admin" : "user";
      responseElemResult.AppendChild(responseDom.CreateElement("login_name")).InnerText = _logonUserInfo.ArasUser;
      responseElemResult.AppendChild(responseDom.CreateElement("database")).InnerText = _logonUserInfo.ArasDataBaseName;
      System.Xml.XmlNode responseElemPasswordHashAlgorithmName = responseElemResult.AppendChild(responseDom.CreateElement("password_hash_algorithm"));
      // Reports the name of the configured password hash algorithm along with the login details.
      var passwordHashAlgorithm = _passwordHashAlgorithmProvider.GetPasswordHashAlgorithm();
      responseElemPasswordHashAlgorithmName.InnerText = passwordHashAlgorithm.HashAlgorithmName;
      responseElemResult.AppendChild(responseDom.CreateElement("authentication_type")).InnerText = _logonUserInfo.ArasAuthenticationType;

      ISessionI18nContext sessionContext = _sessionI18NProvider.GetSessionI18nContext();
      // The localisation block is written only when a session context is available.
      if (sessionContext != null)
      {
        var i18nResponseElems = BaseXml.AppendNewNode(responseElemResult, "i18nsessioncontext");
        // The offset is formatted with the invariant number format so the decimal separator does
        // not depend on the server culture.
        XmlItem.SetItemProperty(i18nResponseElems, "corporate_to_local_offset", sessionContext.GetCorporateToLocalOffset().ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
        XmlItem.SetItemProperty(i18nResponseElems, "default_language_suffix", sessionContext.GetDefaultLanguageSuffix());
        XmlItem.SetItemProperty(i18nResponseElems, "locale", sessionContext.GetLocale());
        XmlItem.SetItemProperty(i18nResponseElems, "language_code", sessionContext.GetLanguageCode());
        XmlItem.SetItemProperty(i18nResponseElems, "default_language_code", sessionContext.GetDefaultLanguageCode());
        XmlItem.SetItemProperty(i18nResponseElems, "time_zone", sessionContext.GetTimeZone());
        XmlItem.SetItemProperty(i18nResponseElems, "language_suffix", sessionContext.GetLanguageSuffix());
      }

      // Checking the level first avoids sanitising six strings when information logging is off.
      if (_logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
      {
        // Every logged value, including client IP, session id and user agent, is passed through
        // SanitizeString first.
        _logger.LogInformation("UserID: {ArasUserId}, LoginName: {ArasUser}, UserIPAddress: {UserIPAddress}, DatabaseName: {DatabaseName}, ArasSessionId: {ArasSessionId}, UserAgent: {HttpUserAgent}"
          , Aras.Veracode.VeracodeHelper.SanitizeString(_logonUserInfo.ArasUserId)
          , Aras.Veracode.VeracodeHelper.SanitizeString(_logonUserInfo.ArasUser)
          , Aras.Veracode.VeracodeHelper.SanitizeString(_context.ClientIPAddress)
          , Aras.Veracode.VeracodeHelper.SanitizeString(_logonUserInfo.ArasDataBaseName)
          , Aras.Veracode.VeracodeHelper.SanitizeString(_context.Session.ArasSessionId)
          , Aras.Veracode.VeracodeHelper.SanitizeString(_context.Request.Headers.UserAgent));
      }
    }

    public void ErrorIfNotSuperUser(string operation)
    {
      // Root or admin identities pass; everyone else is rejected.
      if (CurrentSecurityPermissions.UserHasRootOrAdminIdentity()) return;

      // Transactions are rolled back before throwing, so writes the request already made are
      // discarded rather than committed.
      _transactionManager.RollbackTransactions();
      throw new InnovatorServerException(FaultCodes.Aras_GeneralServerFault, "Privileged [" + operation + "] not allowed for user");
    }

    public void UpdateItemsPermission(ItemTypeInfo itemTypeDef, string[] itemIds, string permissionToSet, bool doNotMarkItemsModified)
    {
      // An empty or null permission id leaves the items and their relationships unchanged.
      if (string.IsNullOrEmpty(permissionToSet)) return;

      // The criteria object builds the WHERE clause over [ID] for the given ids, and the
      // collection below starts with its parameters.
      ItemCriteria itemCriteriaPerform = new ItemCriteria(_errorLookup, "[ID]", itemIds);
      InnovatorDBCommandParameterCollection parameters = new InnovatorDBCommandParameterCollection(itemCriteriaPerform);
      InnovatorDatabase innovatorDb = _transactionManager.InnovatorDatabase;
      var sqlPerformer = "UPDATE " + innovatorDb.QuoteName(itemTypeDef.InstanceData) +
  "\r\n" + "SET permission_id = @permission_id";
      // Unless told otherwise, the update also stamps the current user and the UTC time as the
      // last modifier.
      if (!doNotMarkItemsModified)
      {
        sqlPerformer += "\r\n" + ", modified_by_id = @modified_by_id" +
          "\r\n" + ", modified_on = @utcNow";
        parameters.Add("@modified_by_id", InnovatorDataType.Id, _logonUserInfo.ArasUserId);
        parameters.Add("@utcNow", InnovatorDataType.Date, DateTime.UtcNow);
      }
      parameters.Add("@permission_id", InnovatorDataType.Id, permissionToSet);
      sqlPerformer = sqlPerformer + " WHERE " + itemCriteriaPerform.SqlClause;
      // set permission for all items
      innovatorDb.ExecuteSQL(sqlPerformer, parameters);

      // Clear up cache
      _cache.ClearCachedItem(itemTypeDef.Name, itemIds);

      // Cascades the new permission into relationships that follow their source's access, starting
      // with "for all" relationship types included.
      UpdateRelationshipsPerms(itemTypeDef.Id, itemIds, permissionToSet, true, new Dictionary<string, string>());
    }

    /// <summary>
    /// Macro for recursive updating permission for item
    /// </summary>
    public void UpdateRelationshipsPerms(string itemTypeId, string[] idList, string newPermissionId, bool includeForAll, Dictionary<string, string> propsForUpdate)
    {
      // Relationship types whose source is this item type; includeForAll decides whether "for all"
      // types are part of the list.
      List<RelationshipTypeInfo> relTypeList = _cacheRelationshipType.GetRelTypesList(itemTypeId, includeForAll);
      // No relationship types ends this level of the recursion.
      if (relTypeList.Count == 0)
      {
        return;
      }

      // Keys are indexes into relTypeList; values are relationship item ids under the given
      // sources whose type follows source access.
      Dictionary<int, List<string>> useSrcAccessRelshipItems = GetUseSrcAccessRelshipItemsDictionary(idList, relTypeList);

      // {0} is the table and {1} the WHERE clause, both filled per relationship type below.
      string updateSql = "UPDATE {0} \r\n" +
            "SET [PERMISSION_ID] = @permission_id";

      // Each extra entry adds a column set from a same-named parameter; {"owned_by_id": x} adds ",
      // [owned_by_id] = @owned_by_id", bound below as an id value.
      foreach (var item in propsForUpdate)
      {
        updateSql += ",\r\n" + string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "[{0}] = @{0}", item.Key);
      }

      // The FROM repeats the table with a FORCESEEK table hint on the update.
      updateSql += "\r\nFROM {0} WITH (FORCESEEK)";
      updateSql += "\r\nWHERE {1}";

      foreach (var item in useSrcAccessRelshipItems)
      {
        // The dictionary key indexes back into the list it was built from.
        RelationshipTypeInfo rsType = relTypeList[item.Key];

        // The relationship ids replace the source ids, so they become the sources for the next
        // recursive level.
        idList = item.Value.ToArray();
        ItemCriteria criteria = new ItemCriteria(_errorLookup, "[ID]", idList);
        string sql = string.Format(System.Globalization.CultureInfo.InvariantCulture, updateSql, _transactionManager.InnovatorDatabase.GetTableName(rsType.InstanceData), criteria.SqlClause);

        InnovatorDBCommandParameterCollection parameters = new InnovatorDBCommandParameterCollection(criteria);
        parameters.Add("@permission_id", InnovatorDataType.Id, newPermissionId);

        foreach (var prop in propsForUpdate)
        {
          parameters.Add("@" + prop.Key, InnovatorDataType.Id, prop.Value);
        }

        // Each flagged relationship type gets one UPDATE for all of its matching items.
        _transactionManager.InnovatorDatabase.ExecuteSQL(sql, parameters);

        // update permission for relships
        UpdateRelationshipsPerms(rsType.RelationshipId, idList, newPermissionId, !String.IsNullOrEmpty(rsType.SourceId), propsForUpdate);
      }
    }

    /// <summary>
    /// Used in method PermissionsInternal.UpdateRelationshipsPerms
    ///   Get 'use_src_accesss' flagged Relationship Items
    /// </summary>
    /// <returns>
    /// Dictionary 'Relationships Items flagged by "use_src_access" ' by 'relTypes array indexes list'
    /// </returns>
    public Dictionary<int, List<string>> GetUseSrcAccessRelshipItemsDictionary(string[] idList, List<RelationshipTypeInfo> rsTypes)
    {
      // Returns an empty dictionary when no type is flagged or no relationship item has one of the
      // given sources.
      var rsItemsList = new Dictionary<int, List<string>>();

      // No column name is passed: the clause becomes either a derived table to join or the right
      // side of an equality below.
      ItemCriteria criteria = new ItemCriteria(_errorLookup, null, idList);
      InnovatorDBCommandParameterCollection parameters = new InnovatorDBCommandParameterCollection(criteria);

      List<string> relshipTableQueresList = new List<string>();
      for (int i = 0; i < rsTypes.Count; i++)
      {
        var rsType = rsTypes[i];
        if (rsType.UseSrcAccess)
        {
          // The loop index is bound as a constant column, so each result row says which
          // relationship type it came from.
          var indexParam = "@index_" + i.ToString();
          parameters.Add(indexParam, InnovatorDataType.Integer, i);
          // Only types flagged UseSrcAccess are included.
          relshipTableQueresList.Add(" SELECT [ID], \r\n" + //<- Select all Relationship Item IDs
                "[SOURCE_ID], \r\n" + //<- Select all Source IDs of each Relationship Item
                indexParam + " AS relship_idx \r\n" + //<- Constant parameter added for SQL select, indexParam contains
                                                      //<- current index from relTypes TypeInfo array
                "FROM " + _transactionManager.InnovatorDatabase.GetTableName(rsType.InstanceData));
        }
      }

      // With none flagged there are no rows to select.
      if (relshipTableQueresList.Count == 0) return rsItemsList;

      // All flagged relationship tables are unioned and filtered by source id in one query.
      var sql = "SELECT a.id, \r\n" + //Select from SQL sub-query
        "a.relship_idx \r\n" + //Selects already added constant parameter
        "FROM   (" + string.Join(" UNION ALL ", relshipTableQueresList) + ") AS A ";

      // A criteria of type SqlClause is a derived table joined on source id; any other type is
      // appended after "A.[SOURCE_ID] =".
      if (criteria.CriteriaType == ItemCriteriaType.SqlClause)
      {
        sql = sql + "       INNER JOIN " + criteria.SqlClause + " AS B\r\nON A.source_id = B.ID ";//using inline view definitely means having condition there
      }
      else
      {
        sql = sql + " WHERE A.[SOURCE_ID] = " + criteria.SqlClause;
      }

      var ds = _transactionManager.InnovatorDatabase.ExecuteSelectCommand(sql, parameters);
      if (ds.Eof) return rsItemsList; //<- if there are no 'use_src_access' Relationship Items then return empty dictionary

      //fill dictionary with (relTypes array idx, list Id) pair  <key, value>
      while (!ds.Eof)
      {
        string rel_id = ds.GetValue<string>("id");
        // The constant index column is turned back into an int to key the dictionary.
        int rel_idx = Conversions.ToInteger(ds["relship_idx"]);

        List<string> rel_idsListFromMap;
        if (!rsItemsList.TryGetValue(rel_idx, out rel_idsListFromMap))
        {
          // The list is presized from the total row count, though rows may spread over several
          // types.
          rel_idsListFromMap = new List<string>(ds.RowsNumber - 1);
          rsItemsList.Add(rel_idx, rel_idsListFromMap);
        }

        rel_idsListFromMap.Add(rel_id);
        ds.MoveNext();
      }

      return rsItemsList;
    }

    public string CalculatePermissionIdForAddItem(ItemTypeInfo itemType, LifeCycleMapInfo defaultLcMap)
    {
      // The item type's default permission wins; only when it is empty does the lifecycle start
      // state decide.
      string result = itemType.DefaultPermissionId;

      if (string.IsNullOrEmpty(result))
      {
        // Example: no default permission and a lifecycle map whose start state has permission P
        // gives P.
        if (!string.IsNullOrEmpty(defaultLcMap?.StartStateID))
        {
          LifeCycleStateInfo lcs = _cacheLifecycle.GetLCSInfo(defaultLcMap.StartStateID);
          if (!string.IsNullOrEmpty(lcs?.StatePermissionId))
          {
            result = lcs.StatePermissionId;
          }
        }
      }

      // No default and no usable start state permission raises a server fault naming the item
      // type.
      if (string.IsNullOrEmpty(result))
      {
        System.Xml.XmlDocument responseODM = BaseXml.CreateNewXMLDocument();
        Soap.SetErrorMessage(responseODM, FaultCodes.Aras_GeneralServerFault, _errorLookup.Lookup("AddItem_Implementation_noDefaultPermission", itemType.Name));
        throw new InnovatorServerException(responseODM);
      }

      return result;
    }

    /// <summary>
    /// Check permissions for item.
    /// </summary>
    /// <param name="itemTypeInfo">Item type</param>
    /// <param name="idList">The are item's ids</param>
    /// <param name="permissionType">
    /// Enum PermissionType {{can_add, can_delete, can_discover, can_get, can_move, can_relationships, can_update, can_admin, can_vault}
    /// All permission names are in the lowercase. It is the same names as in databese table "innovator.tbl_Permission" (is Permission table).
    /// </param>
    /// <returns></returns>
    public bool HasPermissions(ItemTypeInfo itemTypeInfo, string[] idList, PermissionType permissionType)
    {
      IList<string> failedIds;
      // Same check without reporting which ids failed.
      return HasPermissions(itemTypeInfo, null, idList, permissionType, null, out failedIds);
    }

    /// <summary>
    /// Check permissions for item.
    /// </summary>
    /// <param name="itemTypeInfo">Item type</param>
    /// <param name="classification">Is used for 'can_add' to choose permissions for 'for_all' RelationshipType</param>
    /// <param name="idList">The are item's ids</param>
    /// <param name="permissionType">
    /// Enum PermissionType {{can_add, can_delete, can_discover, can_get, can_move, can_relationships, can_update, can_admin, can_vault}
    /// All permission names are in the lowercase. It is the same names as in databese table "innovator.tbl_Permission" (is Permission table).
    /// </param>
    /// <param name="addRelshipPermInfo">Is used for 'can_add' of 'use src_access' RelationshipType</param>
    /// <returns></returns>
    public bool HasPermissions(ItemTypeInfo itemTypeInfo, string classification, string[] idList, PermissionType permissionType, PermissionsInfo2AddRelationship addRelshipPermInfo)
    {
      IList<string> failedIds;
      // Same check with classification and relationship source details, discarding the failed ids.
      return HasPermissions(itemTypeInfo, classification, idList, permissionType, addRelshipPermInfo, out failedIds);
    }

    public void CheckPermissions(ItemTypeInfo itemType, string[] idList, PermissionType permissionType)
    {
      // Throws InsufficientPermissionsException when any id fails.
      CheckPermissions(itemType, (string)null, idList, permissionType, null);
    }

    public void CheckPermissions(ItemTypeInfo itemType, string classification, string[] idList, PermissionType permissionType)
    {
      CheckPermissions(itemType, classification, idList, permissionType, null);
    }

    public void CheckPermissions(ItemTypeInfo itemTypeInfo, string[] idList, PermissionType permissionType, PermissionsInfo2AddRelationship addRelshipPermInfo)
    {
      CheckPermissions(itemTypeInfo, null, idList, permissionType, addRelshipPermInfo);
    }

    /// <summary>
    /// True only when at least one id was evaluated and none came back as 0; an empty result counts
    /// as denied.
    /// </summary>
    private bool HasPermissions(ItemTypeInfo itemTypeInfo, string classification, string[] idList, PermissionType permissionType, PermissionsInfo2AddRelationship addRelshipPermInfo, out IList<string> failedIds)
    {
      IReadOnlyCollection<string> identityList = CurrentSecurityPermissions.CurrentUserIdentitiesList;
      var hasPermissionsForIds = GetPermissionsEx(itemTypeInfo, classification, idList, identityList, permissionType, addRelshipPermInfo);
      // Failed ids are kept so CheckPermissions can name them in its exception.
      failedIds = hasPermissionsForIds.Where(x => x.Value == 0).Select(x => x.Key).ToList();
      return hasPermissionsForIds.Count > 0 && !failedIds.Any();
    }

    private void CheckPermissions(ItemTypeInfo itemTypeInfo, string classification, string[] idList, PermissionType permissionType, PermissionsInfo2AddRelationship addRelshipPermInfo)
    {
      IList<string> failedIds;
      // Reuses the shared check so the exception can list exactly the ids that failed.
      var hasPermissions = HasPermissions(itemTypeInfo, classification, idList, permissionType, addRelshipPermInfo, out failedIds);
      if (!hasPermissions)
      {
        throw InsufficientPermissionsException.Create(_errorLookup,
          FailedPermissionDetailsFactory.Create(permissionType, itemTypeInfo, failedIds));
      }
    }

    /// <summary>
    /// if idList is null then check PermissionType.Add permission
    /// </summary>
    /// <param name="itemTypeInfo"></param>
    /// <param name="idList"></param>
    /// <param name="identityList"></param>
    /// <param name="permissionType"></param>
    /// <param name="addRelshipPermInfo">
    /// if permission type is can_add and itemType is "use_src_access" = "1" then sourceId and sourceTypeId must be set.
    /// </param>
    /// <returns></returns>
    private Dictionary<string, int> GetPermissionsEx(ItemTypeInfo itemTypeInfo, string[] idList, IReadOnlyCollection<string> identityList, PermissionType permissionType, PermissionsInfo2AddRelationship addRelshipPermInfo)
    {
      // Forwards with no classification.
      return GetPermissionsEx(itemTypeInfo, null, idList, identityList, permissionType, addRelshipPermInfo);
    }

    /// <summary>
    /// if idList is null then check PermissionType.Add permission
    /// </summary>
    /// <param name="itemTypeInfo"></param>
    /// <param name="classification">Is used for 'can_add' to choose permissions for 'for_all' RelationshipType</param>
    /// <param name="idList"></param>
    /// <param name="identityList"></param>
    /// <param name="permissionType"></param>
    /// <param name="addRelshipPermInfo"></param>
    /// <returns></returns>
    private Dictionary<string, int> GetPermissionsEx(ItemTypeInfo itemTypeInfo, string classification, string[] idList, IReadOnlyCollection<string> identityList, PermissionType permissionType, PermissionsInfo2AddRelationship addRelshipPermInfo)
    {
      // The requested type is kept because a source-access add is switched to Update below, and
      // the final fill step still needs the original.
      PermissionType originalPermType = permissionType;
      // A null list means an add check on one not-yet-existing item, keyed by an empty string;
      // duplicates are removed because result.Add below rejects repeated keys.
      var comparedToSourcePerms = idList == null ? new[] { string.Empty } : idList.Distinct().ToArray();
      Dictionary<string, int> result = new Dictionary<string, int>(comparedToSourcePerms.Length);

      // A super user identity grants every requested id without querying.
      if (CurrentSecurityPermissions.IdentityListHasId(identityList, new[] { SysIdentities.SuperUser }))
      {
        foreach (string id in comparedToSourcePerms)
        {
          result.Add(id, 1);
        }
        return result;
      }

      // Adding a relationship that follows its source's access needs update rights on the source
      // item instead.
      if (itemTypeInfo.IsRelationshipAndUseSrcAccess && permissionType == PermissionType.Add)
      {
        permissionType = PermissionType.Update;
        if (addRelshipPermInfo == null || string.IsNullOrEmpty(addRelshipPermInfo.SourceId))
        {
          throw new ArgumentException("addRelshipPermInfo is not specified or its sourceID is empty");
        }

        var sourceTypeId = addRelshipPermInfo.SourceTypeId;
        if (string.IsNullOrEmpty(sourceTypeId))
        {
          throw new ArgumentException("addRelshipPermInfo has empty sourceTypeID4ForAllRelationshipType, but item is 'for_all' relationship");
        }

        // Both the item type and the ids are replaced by the source's, so the result is keyed by
        // the source id.
        itemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Id, sourceTypeId);
        comparedToSourcePerms = new string[] { addRelshipPermInfo.SourceId };
      }

      if (permissionType == PermissionType.Add)
      {
        // Each id is checked by a stub Item element of the item type's name carrying that id,
        // which the item type's add rule inspects.
        foreach (string id in comparedToSourcePerms)
        {
          System.Xml.XmlDocument itemDom = BaseXml.CreateNewXMLDocument();
          itemDom.LoadXml("<Item type='" + itemTypeInfo.Name + "'/>");
          itemDom.DocumentElement.SetAttribute("id", id);
          bool canAdd;
          if (classification == null)
          {
            // The classification overload is used only when one was supplied.
            canAdd = itemTypeInfo.HasCanAdd(_errorLookup, _getItem, itemDom.DocumentElement, false, CurrentSecurityPermissions);
          }
          else
          {
            canAdd = itemTypeInfo.HasCanAdd(_errorLookup, _getItem, itemDom.DocumentElement, classification, false, CurrentSecurityPermissions);
          }
          result.Add(id, canAdd ? 1 : 0);
        }
      }
      else
      {
        // Other types build a get request that selects only the id for the listed items, filtered
        // by the permission type name, so only permitted rows come back.
        System.Xml.XmlElement newElem = BaseXml.CreateNewXMLDocument().CreateElement("Item");
        newElem.SetAttribute("type", itemTypeInfo.Name);
        newElem.SetAttribute("idlist", string.Join(",", comparedToSourcePerms));
        newElem.SetAttribute("select", "id");
        var qData = _getItem.GetSelectSql(itemTypeInfo, newElem, false, false, PermissionsImplementation.PermissionTypeConvert.ToString(permissionType));
        string tables = qData.FromTables.ToString();
        InnovatorDBCommandParameterCollection parameters = qData.DbCommandParameters;

        // The FromTables text of the generated query is run as the whole statement.
        var ds = _transactionManager.InnovatorDatabase.ExecuteSelectCommand(tables, parameters);

        // Starts as every requested id; ids returned by the query are removed, and what remains is
        // denied.
        var diff = new HashSet<string>(comparedToSourcePerms);

        // With no rows at all, admins may still update private Permission items; a non-empty
        // answer replaces the result and nothing is marked denied.
        if (ds.Eof)
        {
          // check can_update for private permission
          var checkCanUpdateResult = CheckCanUpdateForPrivatePermissions(itemTypeInfo, comparedToSourcePerms, permissionType);
          if (checkCanUpdateResult.Count > 0)
          {
            result = checkCanUpdateResult;
            diff.Clear();
          }
        }
        else if (!comparedToSourcePerms.All(string.IsNullOrEmpty))
        {
          while (!ds.Eof)
          {
            string idFromQry = (string)ds["id"];
            diff.Remove(idFromQry);
            result[idFromQry] = 1;
            ds.MoveNext();
          }
        }

        // Ids that came back nowhere are marked 0, except for a source-access add, where an
        // unreturned source leaves the result empty and HasPermissions reads that as denied.
        if (originalPermType != PermissionType.Add)
        {
          foreach (var id in diff)
          {
            result.Add(id, 0);
          }
        }
      }

      return result;
    }

    private Dictionary<string, int> CheckCanUpdateForPrivatePermissions(ItemTypeInfo itemTypeInfo, string[] idList, PermissionType permissionType)
    {
      // Grants update on Permission items to admin identity holders when every requested
      // permission is private; otherwise returns an empty map.
      var accessDict = new Dictionary<string, int>();

      // check can_update for private permission
      if (permissionType == PermissionType.Update && string.Equals(itemTypeInfo.Name, "Permission", StringComparison.Ordinal) && CurrentSecurityPermissions.UserHasAdminIdentity())
      {
        ItemCriteria criteria = new ItemCriteria(_errorLookup, "[ID]", idList);
        InnovatorDBCommandParameterCollection parameters = new InnovatorDBCommandParameterCollection();
        parameters.Add(criteria);
        parameters.Add("@is_private", InnovatorDataType.Boolean, "1");
        // Counts the requested ids whose Permission row is flagged private.
        var checkForPrivatePermsQry = "SELECT DISTINCT [ID] FROM " + _transactionManager.InnovatorDatabase.GetTableName(itemTypeInfo) + " WHERE [is_private] = @is_private and " + criteria.SqlClause;
        var canUpdateForPrivatePermsDs = _transactionManager.InnovatorDatabase.ExecuteSelectCommand(checkForPrivatePermsQry, parameters);

        // All or nothing: with 3 ids of which only 2 are private the row count is 2, not 3, so the
        // map stays empty and the caller denies all three.
        if (!canUpdateForPrivatePermsDs.Eof && canUpdateForPrivatePermsDs.RowsNumber == idList.Length)
        {
          // all requested permissions are private
          while (!canUpdateForPrivatePermsDs.Eof)
          {
            accessDict.Add(canUpdateForPrivatePermsDs.GetValue<string>(0), 1);
            canUpdateForPrivatePermsDs.MoveNext();
          }
        }
      }
      return accessDict;
    }

    public bool GetPermissionsEx(ItemTypeInfo itemType, string itemId, IReadOnlyCollection<string> identityList, PermissionType permissionType, PermissionsInfo2AddRelationship addRelshipPermInfo)
    {
      // A null id becomes an empty string, which the shared check treats as an add on a new item.
      if (itemId == null)
      {
        itemId = string.Empty;
      }
      // The single answer is read back by the same key that was passed in.
      return GetPermissionsEx(itemType, new string[] { itemId }, identityList, permissionType, addRelshipPermInfo)[itemId] > 0;
    }

    public string GetIdentitiesList(IInnovatorDatabase innovatorDatabase, string userId)
    {
      // Returns the SQL-ready identity list the identities manager builds for the user.
      return Aras.Server.Security.IdentitiesManager.Create(innovatorDatabase, _cacheIdentity, userId).AllIdentitiesSqlList;
    }

    public string[] GetDescendantIdentityIds(IInnovatorDatabase innovatorDatabase, string[] identityIds)
    {
      if (innovatorDatabase == null)
      {
        // The database argument is checked for null but not passed on; the lookup itself uses only
        // the identity cache.
        throw new ArgumentNullException(nameof(innovatorDatabase));
      }
      return new Aras.Server.Security.IdentityCollectionProvider(_cacheIdentity)
        .GetDescendantIdentityIdsImplementation(identityIds).ToArray();
    }

    public string[] GetAncestorIdentityIds(IInnovatorDatabase innovatorDatabase, string[] identityIds)
    {
      if (innovatorDatabase == null)
      {
        // Same null check as for descendants; ancestors also come from the identity cache alone.
        throw new ArgumentNullException(nameof(innovatorDatabase));
      }
      return new Aras.Server.Security.IdentityCollectionProvider(_cacheIdentity)
              .GetAncestorIdentityIdsImplementation(identityIds).ToArray();
    }

    public IReadOnlyCollection<UsersWithAccessToItem> GetUsersWithAccessToItems(GetUsersWithAccessToItemsContext context)
    {
      // Delegates to the injected query object; nothing here filters or caches the answer.
      return _getUsersWithAccessToItemsQuery.Ask(context);
    }
  }
}
