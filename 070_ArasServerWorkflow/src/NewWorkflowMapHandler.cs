using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;

namespace Aras.Server.Workflow;

/// <summary>
/// The item action New Workflow Map (also New_Workflow_Map): adds the workflow map the request item
/// describes with its two activities a map starts from, a Start activity and an End activity, and
/// answers the added map.
/// </summary>
internal sealed class NewWorkflowMapHandler(IErrorLookup errorLookup, IAddItem addItem) : IActionHandler<NewWorkflowMap>
{
    public void Invoke(NewWorkflowMap action)
    {
        XmlElement map = Soap.GetNotNullRequestItem(action.InDom, errorLookup);
        map.SetAttribute("action", "add");
        XmlNode relationships = map.SelectSingleNode("Relationships") ?? map.AppendChild(action.InDom.CreateElement("Relationships"));
        foreach (string activity in new[] { "<name>Start</name><is_start>1</is_start>", "<name>End</name><is_end>1</is_end>" })
        {
            var mapActivity = (XmlElement)relationships.AppendChild(action.InDom.CreateElement("Item"));
            mapActivity.SetAttribute("type", "Workflow Map Activity");
            mapActivity.SetAttribute("action", "add");
            mapActivity.InnerXml = "<related_id><Item type='Activity Template' action='add'>" + activity + "</Item></related_id>";
        }

        addItem.AddItem(action.InDom, action.OutDom);
    }
}
