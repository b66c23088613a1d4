/*
 * Reads the request item's item type and id attribute, then fetches that item's keyed_name and
 * team_id from the database. It returns them as an InstantiateWorkflowItemInfo holding the item
 * type id, the name and the team id.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.DataAccess;

#nullable enable

namespace Aras.Server.Workflow.Process.Instantiation;

internal sealed class GetInstanitationProcessItemInfoHandler
  : IActionHandler<GetInstanitationProcessItemInfo, InstantiateWorkflowItemInfo>
{
  private readonly IErrorLookup _errorLookup;
  private readonly ICacheItemType _cacheItemType;
  private readonly IGetItem _getItem;

  public GetInstanitationProcessItemInfoHandler(
    IErrorLookup errorLookup,
    ICacheItemType cacheItemType,
    IGetItem getItem)
  {
    _errorLookup = errorLookup;
    _cacheItemType = cacheItemType;
    _getItem = getItem;
  }
  
  public InstantiateWorkflowItemInfo Invoke(GetInstanitationProcessItemInfo action)
  {
    var rootItemNode = Soap.GetNotNullRequestItem(action.ItemDom, _errorLookup);
    ItemTypeInfo itemTypeInfo = _cacheItemType.GetItemType(rootItemNode);
    string workflowProcessId = rootItemNode.GetAttribute("id");
    
    // Only the two needed columns are selected, filtered by the item's id. The name passed back is
    // the keyed_name, not the name property.
    IInnovatorDataSet rs_wfp = _getItem.GetItemInfoFromDatabase(
        itemTypeInfo,
        new[] { "keyed_name", "team_id" },
        new ItemCriteria(_errorLookup, "id", workflowProcessId));
    
    string teamId = rs_wfp.GetValue<string>("team_id");
    string workflowProcessName = rs_wfp.GetValue<string>("keyed_name");
    
    return new InstantiateWorkflowItemInfo(itemTypeInfo.Id, workflowProcessName, teamId);
  }
}
