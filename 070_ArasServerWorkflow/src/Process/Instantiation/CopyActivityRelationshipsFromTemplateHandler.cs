/*
 * Copies the five kinds of per-activity template relationships (methods, tasks, variables, emails
 * and transitions) onto the cloned activities of a new workflow process. Each template item type
 * is looked up by name in the item type cache. Then one CopyRelationshipsFromTemplate action per
 * kind is sent through the action processor, each with the same activity dictionary. That
 * dictionary maps an original template activity id to the XML node of its cloned activity, so
 * every copy step can find the clone it attaches to.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;

#nullable enable

namespace Aras.Server.Workflow.Process.Instantiation;

internal sealed class CopyActivityRelationshipsFromTemplateHandler : IActionHandler<CopyActivityRelationshipsFromTemplate>
{
  private readonly ICacheItemType _cacheItemType;
  private readonly IActionProcessor _actionProcessor;

  public CopyActivityRelationshipsFromTemplateHandler(
    ICacheItemType cacheItemType,
    IActionProcessor actionProcessor)
  {
    _cacheItemType = cacheItemType;
    _actionProcessor = actionProcessor;
  }
  
  public void Invoke(CopyActivityRelationshipsFromTemplate action)
  {
    // Shared by all five copy steps: its keys select whose template relationships are read, and
    // its values receive the copies.
    Dictionary<string, XmlElement> act_dict = action.DictionaryOfActivities;

    var itemType_MethodTemplate = _cacheItemType.GetItemType(CriteriaType.Name, "Activity Template Method");
    var itemType_TaskTemplate = _cacheItemType.GetItemType(CriteriaType.Name, "Activity Template Task");
    var itemType_VariableTemplate = _cacheItemType.GetItemType(CriteriaType.Name, "Activity Template Variable");
    var itemType_EmailTemplate = _cacheItemType.GetItemType(CriteriaType.Name, "Activity Template Email");
    var itemType_TransitionTemplate = _cacheItemType.GetItemType(CriteriaType.Name, "Activity Template Transition");

    // Each call pairs a template item type with the relationship type name to create on the clone,
    // and the calls run in the order shown.
    _actionProcessor.Process(
      new CopyRelationshipsFromTemplate(
        act_dict,
        itemType_MethodTemplate,
        "Activity Method",
        string.Empty));

    _actionProcessor.Process(
      new CopyRelationshipsFromTemplate(
        act_dict,
        itemType_TaskTemplate,
        "Activity Task",
        string.Empty));

    _actionProcessor.Process(
      new CopyRelationshipsFromTemplate(
        act_dict,
        itemType_VariableTemplate,
        "Activity Variable",
        string.Empty));

    _actionProcessor.Process(
      new CopyRelationshipsFromTemplate(
        act_dict,
        itemType_EmailTemplate,
        "Activity EMail",
        string.Empty));

    _actionProcessor.Process(
      new CopyRelationshipsFromTemplate(
        act_dict,
        itemType_TransitionTemplate,
        "Activity Transition",
        string.Empty));
  }
}
