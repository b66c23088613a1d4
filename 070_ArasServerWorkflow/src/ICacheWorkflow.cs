using System.Linq;
using System.Diagnostics;
using Aras.Server.Core;

namespace Aras.Server.Workflow
{
  /// <summary>
  /// Adds workflow map lookups to ICacheWorkflowPublic for use inside this assembly. CriteriaType
  /// decides how GetWorkflowMapInfo reads its single string argument: as workflow id, workflow name
  /// or item id.
  /// </summary>
  internal interface ICacheWorkflow : ICacheWorkflowPublic
  {
    /// <summary>
    /// Get WorkflowMapInfo by criteria.
    /// - criteria = None: Use criteriaValue as Workflow ID.
    /// - criteria = Name: Use criteriaValue as Workflow name.
    /// - criteria = Item: Use criteriaValue as Item ID.
    /// </summary>
    /// <param name="criteriaType">The type of criteria used for retrieval.</param>
    /// <param name="criteriaValue">The value of the criteria.</param>
    /// <returns>WorkflowMapInfo for the specified criteria.</returns>
    WorkflowMapInfo GetWorkflowMapInfo(CriteriaType criteriaType, string criteriaValue);

    /// <summary>
    /// Get activity template list from cache for the passed workflow map id.
    /// </summary>
    /// <param name="workflowMapId">The workflow map id.</param>
    /// <returns>Activity template list in WorkflowMap.</returns>
    ActivityTemplateList GetActivityTemplateList(string workflowMapId);
  }
}
