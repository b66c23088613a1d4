/*
 * Builds one grid row for a workflow activity assignment, using the same nine-cell layout as the
 * project activity rows. It reads child elements of the activity item and of its nested Workflow
 * Process item. Lock type and icon come from the action processor, using the assignment's
 * locked_by_id attribute and the logged-on user. Every text cell is written as CDATA after CData
 * splits any "]]>" inside it, and userdata entries carry the assignment, refusal, delegation and
 * attached-item values.
 */
namespace Aras.Server.InBasket.GetAssignedTasksInternal;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using System;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;

internal sealed class GetAssignedWorkflowActivitiesXmlForGridHandler : IActionHandler<GetAssignedWorkflowActivitiesXmlForGrid, StringBuilder>
{
    private readonly IActionProcessor _actionProcessor;
    private readonly ILogonUserInfo _logonUserInfo;

    public GetAssignedWorkflowActivitiesXmlForGridHandler(IActionProcessor actionProcessor, ILogonUserInfo logonUserInfo)
    {
        _actionProcessor = actionProcessor;
        _logonUserInfo = logonUserInfo;
    }

    public StringBuilder Invoke(GetAssignedWorkflowActivitiesXmlForGrid action)
    {
        var workflowActivity = action.WorkflowActivity;
        StringBuilder sb = new StringBuilder();

        XmlNode state = workflowActivity.SelectSingleNode("state");
        XmlNode assignmentId = workflowActivity.SelectSingleNode("id");
        XmlNode assignId = workflowActivity.SelectSingleNode("assignmentID");
        XmlNode assignee = workflowActivity.SelectSingleNode("assignee");
        XmlNode lockedBy = workflowActivity.SelectSingleNode("assignmentID/@locked_by_id");
        // The label is used unless is_null is set to something other than "0", in which case the
        // name element is used instead; InnerXml below keeps any markup inside the label.
        XmlNode activityLabel = workflowActivity.SelectSingleNode("label[not(@is_null) or @is_null='0']") ?? workflowActivity.SelectSingleNode("name");
        XmlNode message = workflowActivity.SelectSingleNode("message");
        XmlNode activeDate = workflowActivity.SelectSingleNode("active_date");

        // This item, its name, attached_id, attached_type_id, attached_type_name and id, plus
        // can_refuse and can_delegate, are read without null checks, so the row requires them all.
        XmlNode workflowProcessNode = workflowActivity.SelectSingleNode("WorkflowProcess/Item[@type='Workflow Process']");

        XmlNode nameWorkflowNode = workflowProcessNode.SelectSingleNode("name");

        (string lockType, string imagePath) = _actionProcessor.Process(new GetLockData(lockedBy.InnerText, _logonUserInfo.ArasUserId));

        // The row id joins the id element and the assignmentID text with a colon, so "A1" and "B2"
        // give "A1:B2".
        sb.Append("<tr id='" + SecurityElement.Escape(assignmentId.InnerText + ":" + assignId.InnerText) + "'>");
        sb.Append("<td><![CDATA[<img align='center' src='" + imagePath + "' />]]></td>");
        sb.AppendFormat(CultureInfo.InvariantCulture, "<td><![CDATA[<img align='center' src='{0}' />]]></td>", "../images/InBasketWorkflow.svg");
        sb.Append("<td><![CDATA[" + CData(nameWorkflowNode.InnerText) + "]]></td>");
        sb.Append("<td><![CDATA[" + CData(activityLabel.InnerXml) + "]]></td>");
        sb.Append("<td><![CDATA[" + CData(state.InnerText) + "]]></td>");
        sb.Append("<td><![CDATA[");
        // A missing active_date shows "n/a", while a missing message or assignee gives an empty
        // cell.
        sb.Append(CData(activeDate?.InnerText ?? "n/a"));
        sb.Append("]]></td>");
        // This empty cell is in the due-date position of project rows, keeping both row kinds at
        // nine cells in the same order.
        sb.Append("<td><![CDATA[]]></td>");
        sb.Append("<td><![CDATA["); //Activity Message
        sb.Append(CData(message?.InnerText ?? string.Empty));
        sb.Append("]]></td>");
        sb.Append("<td><![CDATA[");// Assigned To
        sb.Append(CData(assignee?.InnerText ?? string.Empty));
        sb.Append("]]></td>");

        sb.Append("<userdata key=\"assignmentType\"     value=\"workflow\" />");
        sb.Append("<userdata key=\"assignmentID\"       value=\"" + SecurityElement.Escape(assignId.InnerText) + "\" />");
        sb.Append("<userdata key=\"lockType\"           value=\"" + SecurityElement.Escape(lockType) + "\" />");
        sb.Append("<userdata key=\"can_refuse\"         value=\"" + SecurityElement.Escape(workflowActivity.SelectSingleNode("can_refuse").InnerText) + "\" />");
        sb.Append("<userdata key=\"can_delegate\"       value=\"" + SecurityElement.Escape(workflowActivity.SelectSingleNode("can_delegate").InnerText) + "\" />");
        sb.Append("<userdata key=\"attachedId\"         value=\"" + SecurityElement.Escape(workflowProcessNode.SelectSingleNode("attached_id").InnerText) + "\" />");
        sb.Append("<userdata key=\"attachedTypeId\"     value=\"" + SecurityElement.Escape(workflowProcessNode.SelectSingleNode("attached_type_id").InnerText) + "\" />");
        sb.Append("<userdata key=\"attachedType\"       value=\"" + SecurityElement.Escape(workflowProcessNode.SelectSingleNode("attached_type_name").InnerText) + "\" />");
        sb.Append("<userdata key=\"workflowProcessId\"  value=\"" + SecurityElement.Escape(workflowProcessNode.Attributes.GetNamedItem("id").InnerText) + "\" />");
        sb.Append("</tr>");

        return sb;
    }

    /// <summary>
    /// Closes and reopens the CDATA section around each "]]&gt;", so "a]]&gt;b" becomes
    /// "a]]]]&gt;&lt;![CDATA[&gt;b", which a parser reads back as "a]]&gt;b"; a null value throws.
    /// </summary>
    private static string CData(string value)
    {
        return value.Replace("]]>", "]]]]><![CDATA[>", StringComparison.Ordinal);
    }
}
