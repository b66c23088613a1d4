/*
 * Clones each activity template of a workflow map into a new Activity under the workflow process.
 * It returns a dictionary from the template id to the cloned activity's item node. For every
 * template row, it creates a Workflow Process Activity relationship on the process node, copies
 * the sort order from the map, and fills the related Activity with the template's non-system
 * properties. The process owner is read once up front and becomes the owner of every cloned
 * activity.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.DataAccess;

#nullable enable

namespace Aras.Server.Workflow.Process.Instantiation;

internal sealed class GetActivitiesDictionaryHandler : IActionHandler<GetActivitiesDictionary, Dictionary<string, XmlElement>>
{
  private readonly ICacheItemType _cacheItemType;
  private readonly ICacheProperties _cacheProperties;
  private readonly IActionProcessor _actionProcessor;
  private readonly IItemTypeModule _itemTypeModule;
  private readonly ISessionI18nProvider _sessionI18NProvider;

  public GetActivitiesDictionaryHandler(
    ICacheItemType cacheItemType,
    ICacheProperties cacheProperties,
    IActionProcessor actionProcessor,
    IItemTypeModule itemTypeModule,
    ISessionI18nProvider sessionI18NProvider)
  {
    _cacheItemType = cacheItemType;
    _cacheProperties = cacheProperties;
    _actionProcessor = actionProcessor;
    _itemTypeModule = itemTypeModule;
    _sessionI18NProvider = sessionI18NProvider;
  }
  
  public Dictionary<string, XmlElement> Invoke(GetActivitiesDictionary action)
  {
    ItemTypeInfo itemTypeActivity = _cacheItemType.GetItemType(CriteriaType.Name, "Activity");

    //Create hash for to store cloned activities...
    Dictionary<string, XmlElement> clonedActivitiesDictionary = new Dictionary<string, XmlElement>();

    //we will need this value later for new (cloned) activities
    string owner_id = XmlItem.GetPropertyValue(
      _cacheItemType.GetItemType(CriteriaType.Name, "Workflow Process")
        .GetProperty(_cacheProperties, "process_owner"),
      action.WorkflowProcess,
      _sessionI18NProvider.GetSessionI18nContext());

    // The query returns one row per template. The loop counter only bounds the number of passes,
    // and MoveNext advances the cursor.
    IInnovatorDataSet activityTemplateRs = _actionProcessor.Process<IInnovatorDataSet>(
      new GetActivityTemplateDataSet(action.WorkflowMapId));

    for(int cnt = 0; 
      cnt < activityTemplateRs.RowsNumber;
      cnt++)
    {
      string original_act_id = activityTemplateRs.GetValue<string>("id");

      //create Activity relationship
      XmlElement new_act_relationship = _itemTypeModule.CreateNewRelationship(
        "Workflow Process Activity",
        action.WorkflowProcess,
        null,
        action.ResponseDom);
      XmlItem.SetItemProperty(new_act_relationship, "sort_order", activityTemplateRs["sort_order"]?.ToString());

      // The node inside related_id is the new Activity itself, and that node is filled and stored,
      // not the relationship.
      XmlElement new_act_item_node = (XmlElement)new_act_relationship.SelectSingleNode("related_id/Item")!;

      _actionProcessor.Process(
        new FillNodeWithNonSystemProps(
          (InnovatorDataSet)activityTemplateRs,
          itemTypeActivity,
          new_act_item_node));
      //now activity has all user properties from Activity Template

      if(!string.IsNullOrEmpty(owner_id))
      {
        // Set only when the process has a process owner; otherwise owned_by_id keeps whatever the
        // template fill wrote.
        XmlItem.SetItemProperty(new_act_item_node, "owned_by_id", owner_id);
      }

      // Add throws ArgumentException if the same template id appears in two rows.
      clonedActivitiesDictionary.Add(
        original_act_id,
        new_act_item_node);

      activityTemplateRs.MoveNext();
    }

    return clonedActivitiesDictionary;
  }
}
