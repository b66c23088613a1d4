/*
 * Creates one Workflow Process Path relationship for each row of a workflow map path query and
 * returns them keyed by the original map path id. Each new path is created under the cloned
 * activity of its source and given the row's sort order and non-system properties. Its source_id
 * and related_id are then redirected from template activity ids to the ids of the cloned
 * activities. The caller uses the dictionary to copy Pre and Post relationships.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.Paths;

#nullable enable

namespace Aras.Server.Workflow.Process.Instantiation.Paths;

internal sealed class PreparePathsDictionaryHandler
  : IActionHandler<PreparePathsDictionary, Dictionary<string, XmlElement>>
{
  private readonly ICacheItemType _cacheItemType;
  private readonly IItemTypeModule _itemTypeModule;
  private readonly IActionProcessor _actionProcessor;

  public PreparePathsDictionaryHandler(
    ICacheItemType cacheItemType,
    IItemTypeModule itemTypeModule,
    IActionProcessor actionProcessor)
  {
    _cacheItemType = cacheItemType;
    _itemTypeModule = itemTypeModule;
    _actionProcessor = actionProcessor;
  }
  
  public Dictionary<string, XmlElement> Invoke(PreparePathsDictionary action)
  {
    var workflowMapPathRs = action.WorkflowMapPathRs;
    var activityNodes = action.DictionaryOfActivities;
    var workflowProcessPathType = _cacheItemType.GetItemType(CriteriaType.Name, "Workflow Process Path");
    // Sized by the row count, since one entry is added per row.
    var pathNodes = new Dictionary<string, XmlElement>(workflowMapPathRs.RowsNumber);
    
    while (!workflowMapPathRs.Eof)
    {
      string originalWfmPathId = workflowMapPathRs.GetValue<string>("ID");
      string sourceId = workflowMapPathRs.GetValue<string>("SOURCE_ID") ?? string.Empty;
      string relatedId = workflowMapPathRs.GetValue<string>("RELATED_ID") ?? string.Empty;

      XmlElement sourceWfmActivity = activityNodes[sourceId];
      XmlElement newWfpPathRelationship = _itemTypeModule.CreateNewRelationship(
        "Workflow Process Path",
        sourceWfmActivity,
        relatedId,
        action.ResponseDom);
      XmlItem.SetItemProperty(newWfpPathRelationship, "sort_order", workflowMapPathRs["sort_order"]?.ToString());
      _actionProcessor.Process(
        new FillNodeWithNonSystemProps(
          (InnovatorDataSet)workflowMapPathRs,
          workflowProcessPathType,
          newWfpPathRelationship));

      // Runs after the property fill, so the cloned activity ids replace any source or related id
      // set earlier. For example, a row with SOURCE_ID A1 and RELATED_ID A2 ends up pointing at
      // the id attributes of the clones stored under A1 and A2.
      if (!string.IsNullOrEmpty(sourceId))
      {
        XmlItem.SetItemProperty(newWfpPathRelationship, "source_id", activityNodes[sourceId].GetAttribute("id"));
      }

      if (!string.IsNullOrEmpty(relatedId))
      {
        XmlItem.SetItemProperty(newWfpPathRelationship, "related_id", activityNodes[relatedId].GetAttribute("id"));
      }

      // Fix a possible discrepancy: newly cloned Path Pre from zero-state WF Map may be treated
      // as complete.
      XmlItem.SetItemProperty(newWfpPathRelationship, "is_complete", "0");
      
      // Every new path also starts enabled, whatever the map row held.
      XmlItem.SetItemProperty(newWfpPathRelationship, "is_disabled", "0");
      pathNodes.Add(originalWfmPathId, newWfpPathRelationship);

      workflowMapPathRs.MoveNext();
    }

    return pathNodes;
  }
}
