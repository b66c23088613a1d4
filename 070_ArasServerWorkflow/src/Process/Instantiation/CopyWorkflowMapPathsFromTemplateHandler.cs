/*
 * Copies the paths between template activities onto the new workflow process, then copies each
 * path's Pre and Post relationships. Paths are queried for all source activity ids, and nothing
 * else happens when there are none. Otherwise PreparePathsDictionary creates one process path node
 * per map path, keyed by the original path id. That dictionary then feeds two
 * CopyRelationshipsFromTemplate calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.DataAccess;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.Paths;

#nullable enable

namespace Aras.Server.Workflow.Process.Instantiation;

internal sealed class CopyWorkflowMapPathsFromTemplateHandler : IActionHandler<CopyWorkflowMapPathsFromTemplate>
{
  private readonly IActionProcessor _actionProcessor;
  private readonly ICacheItemType _cacheItemType;

  public CopyWorkflowMapPathsFromTemplateHandler(
    IActionProcessor actionProcessor,
    ICacheItemType cacheItemType)
  {
    _actionProcessor = actionProcessor;
    _cacheItemType = cacheItemType;
  }
  
  public void Invoke(CopyWorkflowMapPathsFromTemplate action)
  {
    string[] activities = action.DictionaryOfActivities.Keys.ToArray();

    IInnovatorDataSet workflowMapPathRs = _actionProcessor.Process<IInnovatorDataSet>(
      new GetWorkflowMapPathsDataSet(activities));

    // Skips the item type lookups and both copy steps when the query returned no rows.
    if(!workflowMapPathRs.Eof)
    {
      ItemTypeInfo itemType_WorkflowMapPathPre = _cacheItemType.GetItemType(CriteriaType.Name, "Workflow Map Path Pre");
      ItemTypeInfo itemType_WorkflowMapPathPost = _cacheItemType.GetItemType(CriteriaType.Name, "Workflow Map Path Post");

      // Must run before the copy steps, because they look up the new path nodes by the original
      // path ids held in this dictionary.
      Dictionary<string, XmlElement> path_dict = _actionProcessor.Process<Dictionary<string, XmlElement>>(
        new PreparePathsDictionary(
          workflowMapPathRs,
          action.DictionaryOfActivities,
          action.ResponseDom));

      _actionProcessor.Process(
        new CopyRelationshipsFromTemplate(
          path_dict,
          itemType_WorkflowMapPathPre,
          "Workflow Process Path Pre",
          string.Empty));

      _actionProcessor.Process(
        new CopyRelationshipsFromTemplate(
          path_dict,
          itemType_WorkflowMapPathPost,
          "Workflow Process Path Post",
          string.Empty));
    }
  }
}
