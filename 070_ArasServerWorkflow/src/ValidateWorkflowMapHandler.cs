using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.SoapActions;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.DataAccess;
using Aras.Server.Workflow.Abstractions.Internal.WorkflowMap.Validation;

namespace Aras.Server.Workflow;

/// <summary>
/// The SOAP and item action ValidateWorkflowMap: checks the workflow map the request item names by
/// its id, in turn: a start activity with a path out of it, paths that stay among the map's
/// activities, every other activity but the end reached by a path and left by one, and every path
/// named. The first check that fails is the fault; a valid map is answered "Ok".
/// </summary>
internal sealed class ValidateWorkflowMapHandler(
    IErrorLookup errorLookup,
    IInnovatorContext contextII,
    ISoapActionNameTransformer soapActionNameTransformer,
    IActionProcessor actionProcessor) : IActionHandler<ValidateWorkflowMap>
{
    public void Invoke(ValidateWorkflowMap action)
    {
        string workflowMapId = XmlItem.GetNotEmptyId(Soap.GetNotNullRequestItem(action.InDom, errorLookup), errorLookup);
        string startActivityId = null;
        using (var activities = actionProcessor.Process(new GetActivityTemplateDataSet(workflowMapId)))
        {
            for (; !activities.Eof && startActivityId == null; activities.MoveNext())
            {
                if (activities.GetValue<string>("is_start") == "1")
                {
                    startActivityId = activities.GetValue<string>("id");
                }
            }
        }

        string failure =
            startActivityId == null || !actionProcessor.Process(new CheckActivityHasStartingPath(startActivityId)) ? "ValidateWorkflowMap_NoStartingPath"
            : !actionProcessor.Process(new CheckAllPathesConnectActivitiesInSameWorkflow(workflowMapId)) ? "ValidateWorkflowMap_PathLeavesMap"
            : !actionProcessor.Process(new CheckEntryExitPathForAllActivities(workflowMapId)) ? "ValidateWorkflowMap_NoEntryOrExitPath"
            : !actionProcessor.Process(new CheckPathHasNotNullName(workflowMapId)) ? "ValidateWorkflowMap_PathWithoutName"
            : null;
        if (failure != null)
        {
            Soap.SetErrorMessage(action.OutDom, FaultCodes.Aras_GeneralServerFault, errorLookup.Lookup(failure));
            return;
        }

        Soap.MakeResponseMessage(action.OutDom, "Ok", contextII.GetDecodedHeader("SOAPACTION"), soapActionNameTransformer);
    }
}
