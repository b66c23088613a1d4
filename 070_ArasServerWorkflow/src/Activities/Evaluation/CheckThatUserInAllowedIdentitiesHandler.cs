using System.Linq;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation
{
  /// <summary>
  /// Only a member of the assignee identity, or of the activity's manager, may vote; an automatic
  /// activity, which the workflow completes itself without an assignment, passes.
  /// </summary>
  internal sealed class CheckThatUserInAllowedIdentitiesHandler(ISecurityPermissions securityPermissions, IErrorLookup errorLookup) : IActionHandler<CheckThatUserInAllowedIdentities>
  {
    public void Invoke(CheckThatUserInAllowedIdentities action)
    {
      var identities = securityPermissions.CurrentUserIdentitiesList;
      if (action.Activity.IsAuto || identities.Contains(action.AssigneeId) || identities.Contains(action.Activity.ManagedById))
      {
        return;
      }

      var responseDom = BaseXml.CreateNewXMLDocument();
      var errorMessage = errorLookup.Lookup("EvaluateActivity_UserNotInAllowedIdentities");
      Soap.SetErrorMessage(responseDom, FaultCodes.Aras_GeneralServerFault, errorMessage, "Workflow: EvaluateActivity: " + errorMessage);
      throw new InnovatorServerException(responseDom);
    }
  }
}
