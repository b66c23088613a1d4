/*
 * Collects the identity ids to notify about a forum, a forum item or a user message, using one
 * combined SQL union over forum visibility lists, item bookmarks and user message groups. Alias
 * rows are kept as returned. Each non-alias row is expanded through the identity cache into its
 * descendant identities, and an AML get then narrows those to alias identities. The result keeps
 * first-seen order with no duplicates. Each call costs one SQL query plus one AML request per
 * non-alias row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Security;

namespace Aras.Server.LORRELIN;

internal sealed class GetTargetIdentitiesHandler : 
  IActionHandler<GetTargetIdentities, IList<string>>
{
  private const string QueryForumMessages = "\r\nSELECT fmvb.must_view_id [Identity], iden.is_alias\r\nFROM innovator.[FORUM] forum\r\nLEFT JOIN innovator.[FORUMMUSTVIEWBY] fmvb ON fmvb.source_id = forum.id\r\nINNER JOIN innovator.[IDENTITY] iden ON iden.id = fmvb.must_view_id\r\nWHERE forum.id = @forumId AND NOT forum.forum_type = 'MyBookmarks'\r\nUNION\r\nSELECT fwvb.want_view_id [Identity], iden.is_alias\r\nFROM innovator.[FORUM] forum\r\nLEFT JOIN innovator.[FORUMWANTVIEWBY] fwvb ON fwvb.source_id = forum.id\r\nINNER JOIN innovator.[IDENTITY] iden ON iden.id = fwvb.want_view_id\r\nWHERE forum.id = @forumId AND NOT forum.forum_type = 'MyBookmarks'";
  private const string QueryForumItemMessages = "\r\nSELECT forum.owned_by_id [Identity], iden.is_alias\r\nFROM innovator.[FORUM] forum\r\nINNER JOIN innovator.[FORUMITEM] fi ON fi.source_id = forum.id\r\nINNER JOIN innovator.[IDENTITY] iden ON iden.id = forum.owned_by_id\r\nWHERE fi.item_config_id = @itemConfigId AND forum.forum_type = 'MyBookmarks'\r\nUNION\r\nSELECT fmvb.must_view_id [Identity], iden.is_alias\r\nFROM innovator.[FORUM] forum\r\nINNER JOIN innovator.[FORUMITEM] fi ON fi.source_id = forum.id\r\nLEFT JOIN innovator.[FORUMMUSTVIEWBY] fmvb ON fmvb.source_id = forum.id\r\nINNER JOIN innovator.[IDENTITY] iden ON iden.id = fmvb.must_view_id\r\nWHERE fi.item_config_id = @itemConfigId AND NOT forum.forum_type = 'MyBookmarks'\r\nUNION\r\nSELECT fwvb.want_view_id [Identity], iden.is_alias\r\nFROM innovator.[FORUM] forum\r\nINNER JOIN innovator.[FORUMITEM] fi ON fi.source_id = forum.id\r\nLEFT JOIN innovator.[FORUMWANTVIEWBY] fwvb ON fwvb.source_id = forum.id\r\nINNER JOIN innovator.[IDENTITY] iden ON iden.id = fwvb.want_view_id\r\nWHERE fi.item_config_id = @itemConfigId AND NOT forum.forum_type = 'MyBookmarks'";
  private const string QueryForumMessageGroupMessages = "\r\nSELECT forum.owned_by_id [Identity], iden.is_alias\r\nFROM innovator.[FORUM] forum\r\nINNER JOIN innovator.[FORUMMESSAGEGROUP] fmg ON fmg.source_id = forum.id\r\nINNER JOIN innovator.[IDENTITY] iden ON iden.id = forum.owned_by_id\r\nINNER JOIN innovator.[ALIAS] alias ON alias.related_id = iden.id\r\nINNER JOIN innovator.[USER] u ON u.id = alias.source_id\r\nWHERE forum.forum_type = 'MyBookmarks' AND fmg.group_type = 'UserMessages' AND fmg.user_criteria_id = @userId AND NOT u.id = @userId";
  /// <summary>
  /// {0} receives a comma-joined id list; the get returns only those ids whose identity is an
  /// alias.
  /// </summary>
  private const string QueryAliasIdentity = "\r\n<Item type='Identity' action='get' select='id'>\r\n\t<is_alias condition='eq'>1</is_alias>\r\n\t<id condition='in'>{0}</id>\r\n</Item>";
  /// <summary>
  /// Matches Result/Item under a SOAP Envelope/Body, whether those elements carry the SOAP envelope
  /// namespace or none.
  /// </summary>
  private const string ResultItemsPath = "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item";
  private readonly IDatabase _database;
  private readonly ICacheIdentity _cacheIdentity;
  private readonly IGetItem _getItem;

  public GetTargetIdentitiesHandler(
    IDatabase database,
    ICacheIdentity cacheIdentity,
    IGetItem getItem)
  {
    this._database = database;
    this._cacheIdentity = cacheIdentity;
    this._getItem = getItem;
  }

  public IList<string> Invoke(GetTargetIdentities action)
  {
    string itemId = action.ItemId;
    string itemConfigId = action.ItemConfigId;
    string createdById = action.CreatedById;
    List<string> list = new List<string>();
    // The outer UNIONs merge identical (identity, is_alias) rows across the three queries. Because
    // the combined text references all three parameters, each one is bound on every call.
    string innDbQuery = FormattableString.Invariant($"\r\n{QueryForumMessages}\r\nUNION\r\n{QueryForumItemMessages}\r\nUNION\r\n{QueryForumMessageGroupMessages}\r\n\t\t\t\t");
    InnovatorDBCommandParameterCollection parameters = new InnovatorDBCommandParameterCollection();
    parameters.Add("@forumId", InnovatorDataType.String, (object) itemId);
    parameters.Add("@itemConfigId", InnovatorDataType.String, (object) itemConfigId);
    parameters.Add("@userId", InnovatorDataType.String, (object) createdById);
    IInnovatorDataSet innovatorDataSet = this._database.InnDatabase.ExecuteSelectCommand(innDbQuery, parameters);
    // The do-while runs only when the set has a first row, so an empty result returns an empty
    // list.
    if (!innovatorDataSet.Eof)
    {
      do
      {
        string identityId = (string) innovatorDataSet["identity"];
        // is_alias is compared with the string "1". Any other value, including "0", takes the
        // expansion branch.
        if ((string) innovatorDataSet["is_alias"] == "1")
        {
          // Contains keeps the list unique, but each insert scans the whole list.
          if (!list.Contains(identityId))
            list.Add(identityId);
        }
        else
        {
          // A new provider is built for each non-alias row and asked for the descendants of that
          // single identity.
          IList<string> identityIdsImplementation = new IdentityCollectionProvider(this._cacheIdentity).GetDescendantIdentityIdsImplementation((IList<string>) new string[1]
          {
            identityId
          });
          StringBuilder stringBuilder = new StringBuilder();
          // Ids are placed into the AML as a comma list; for example, descendants A and B give <id
          // condition='in'>A,B</id>.
          stringBuilder.AppendFormat((IFormatProvider) CultureInfo.InvariantCulture, QueryAliasIdentity, (object) string.Join(",", (IEnumerable<string>) identityIdsImplementation));
          XmlDocument resultDom = BaseXml.CreateNewXMLDocument();
          XmlDocument queryDom = BaseXml.CreateNewXMLDocument();
          queryDom.LoadXml(stringBuilder.ToString());
          this._getItem.GetItem(queryDom, resultDom);
          // A fault from the AML get aborts the whole call with an exception, discarding the ids
          // collected so far.
          if (Soap.HasAnyFault(resultDom))
            throw new InnovatorServerException(resultDom);
          foreach (XmlElement selectNode in resultDom.SelectNodes(ResultItemsPath))
          {
            // Only the id attribute of each returned alias identity is added, with the same
            // duplicate check.
            identityId = selectNode.GetAttribute("id");
            if (!list.Contains(identityId))
              list.Add(identityId);
          }
        }
        innovatorDataSet.MoveNext();
      }
      while (!innovatorDataSet.Eof);
    }
    return (IList<string>) list;
  }
}
