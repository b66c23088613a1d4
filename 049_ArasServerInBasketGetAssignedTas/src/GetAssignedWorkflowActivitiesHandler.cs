/*
 * Collects the current assigned workflow activities into a grid-row string. It runs
 * GetAssignedActivities to fill the output document and returns an empty string if that document
 * holds any SOAP fault. Otherwise it appends one row per Activity item under a Result element,
 * each built by the per-activity row action.
 */
namespace Aras.Server.InBasket.GetAssignedTasksInternal;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using System.Text;
using System.Xml;

internal sealed class GetAssignedWorkflowActivitiesHandler : IActionHandler<GetAssignedWorkflowActivities, string>
{
    private readonly IActionProcessor _actionProcessor;

    public GetAssignedWorkflowActivitiesHandler(IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public string Invoke(GetAssignedWorkflowActivities action)
    {
        XmlDocument inDom = action.InDom;
        XmlDocument outDom = action.OutDom;

        _actionProcessor.Process(new GetAssignedActivities(inDom, outDom, true));

        if (Soap.HasAnyFault(outDom))
        {
            return string.Empty;
        }

        StringBuilder sb = new StringBuilder();

        // The "//" prefix searches the whole output document, so Activity items under any Result
        // element are included, in document order.
        XmlNodeList activityNodeList = outDom.SelectNodes("//Result/Item[@type='Activity']");
        for (int i = 0, l = activityNodeList.Count; i < l; ++i)
        {
            var activityNode = (XmlElement)activityNodeList.Item(i);

            sb.Append(_actionProcessor.Process(new GetAssignedWorkflowActivitiesXmlForGrid(activityNode)));
        }

        return sb.ToString();
    }
}
