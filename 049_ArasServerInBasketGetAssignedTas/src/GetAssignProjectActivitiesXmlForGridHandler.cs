/*
 * Builds one grid row, as an XML string, for a project activity assigned to the current user. It
 * reads the activity element and the optional assignee element from the action. It asks the action
 * processor for a lock type and icon path, keyed on the activity's locked_by_id and the logged-on
 * user. It then writes nine td cells and userdata entries carrying the row's identifiers. One
 * scratch td element is reused for the plain-text cells and cleared after each, so attributes set
 * for one cell never reach the next.
 */
namespace Aras.Server.InBasket.GetAssignedTasksInternal;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;

internal sealed class GetAssignProjectActivitiesXmlForGridHandler : IActionHandler<GetAssignProjectActivitiesXmlForGrid, StringBuilder>
{
    private readonly IActionProcessor _actionProcessor;
    private readonly ILogonUserInfo _logonUserInfo;
    private readonly ICacheIdentity _cacheIdentity;

    public GetAssignProjectActivitiesXmlForGridHandler(IActionProcessor actionProcessor, ILogonUserInfo logonUserInfo, ICacheIdentity cacheIdentity)
    {
        _actionProcessor = actionProcessor;
        _logonUserInfo = logonUserInfo;
        _cacheIdentity = cacheIdentity;
    }

    public StringBuilder Invoke(GetAssignProjectActivitiesXmlForGrid action)
    {
        XmlElement activityNode = action.ActivityNd;
        XmlElement assignedToNode = action.AssignedToNd;
        string startDatePattern = action.StartDatePattern;
        string endDatePattern = action.EndDatePattern;
        string currentLocale = action.CurrentLocale;
        // ProjectPropsArray is read by position: index 0 fills the third cell, index 1 becomes
        // projectID and index 2 becomes wbsID; Convert.ToString turns a null entry into an empty
        // string.
        Array projectPropsArray = action.ProjectPropsArray;
        StringBuilder sb = new StringBuilder();
        XmlDocument newDocument = BaseXml.CreateNewXMLDocument();
        XmlElement tdElement = newDocument.CreateElement("td");
        string lockedById = BaseXml.GetNodeElement(activityNode, "locked_by_id");

        (string lockType, string imagePath) = _actionProcessor.Process(new GetLockData(lockedById, _logonUserInfo.ArasUserId));

        // The assignee text falls back in order: the supplied assignee element, then the keyed
        // name of the identity found by managed_by_id, then empty when neither exists or the
        // lookup returns null.
        string assignedTo = string.Empty;

        if (assignedToNode is not null)
        {
            assignedTo = assignedToNode.InnerText;
        }
        else if (activityNode.SelectSingleNode("managed_by_id") is not null)
        {
            var identity = _cacheIdentity.GetIdentityInfo(CriteriaType.Id, activityNode.SelectSingleNode("managed_by_id").InnerText, true);
            assignedTo = identity?.KeyedName ?? string.Empty;
        }

        // The row id and userdata values sit inside attributes, so they pass through
        // SecurityElement.Escape, which replaces the five XML special characters with entities.
        sb.Append(string.Format(CultureInfo.InvariantCulture, "<tr id='{0}'>", SecurityElement.Escape(activityNode.GetAttribute("id"))));
        sb.Append(string.Format(CultureInfo.InvariantCulture, "<td><![CDATA[<img align='center' src='{0}' />]]></td>", imagePath));
        sb.AppendFormat(CultureInfo.InvariantCulture, "<td><![CDATA[<img align='center' src='{0}' />]]></td>", "../images/InBasketProject.svg");

        // Setting InnerText and serialising with OuterXml lets the XML writer escape the text, so
        // "A & B" is written as "A &amp; B".
        tdElement.InnerText = Convert.ToString(projectPropsArray.GetValue(0));
        sb.Append(tdElement.OuterXml);
        // RemoveAll clears both the text and every attribute, which keeps the date attributes
        // below from leaking into later cells.
        tdElement.RemoveAll();

        tdElement.InnerText = BaseXml.GetNodeElement(activityNode, "keyed_name");
        sb.Append(tdElement.OuterXml);
        tdElement.RemoveAll();

        tdElement.InnerText = BaseXml.GetNodeElement(activityNode, "state");
        sb.Append(tdElement.OuterXml);
        tdElement.RemoveAll();

        // Date cells carry their input pattern and locale as attributes, and bgColor takes the
        // activity's status value.
        tdElement.SetAttribute("type", string.Empty, "Date");
        tdElement.SetAttribute("inputformat", string.Empty, startDatePattern);
        tdElement.SetAttribute("locale", string.Empty, currentLocale);
        tdElement.InnerText = BaseXml.GetNodeElement(activityNode, "date_start_sched");
        tdElement.SetAttribute("bgColor", BaseXml.GetNodeElement(activityNode, "status"));
        sb.Append(tdElement.OuterXml);
        tdElement.RemoveAll();

        tdElement.SetAttribute("type", string.Empty, "Date");
        tdElement.SetAttribute("inputformat", string.Empty, endDatePattern);
        tdElement.SetAttribute("locale", string.Empty, currentLocale);
        tdElement.InnerText = BaseXml.GetNodeElement(activityNode, "date_due_sched");
        tdElement.SetAttribute("bgColor", BaseXml.GetNodeElement(activityNode, "status"));
        sb.Append(tdElement.OuterXml);
        tdElement.RemoveAll();

        tdElement.InnerText = BaseXml.GetNodeElement(activityNode, "message");
        sb.Append(tdElement.OuterXml);
        tdElement.RemoveAll();

        tdElement.InnerText = assignedTo;
        sb.Append(tdElement.OuterXml);
        tdElement.RemoveAll();

        // These tags mark the row as a project assignment, with assignmentID always empty and
        // activityType always "Activity2"; the extra spaces and tabs fall between attributes and
        // do not change any value.
        sb.Append("<userdata key=\"assignmentType\" value=\"project\" />");
        sb.Append("<userdata key=\"projectID\"      value=\"" + SecurityElement.Escape(Convert.ToString(projectPropsArray.GetValue(1))) + "\" />");
        sb.Append("<userdata key=\"assignmentID\"   value=\"\" />");
        sb.Append("<userdata key=\"lockType\"       value=\"" + SecurityElement.Escape(lockType) + "\" />");
        sb.Append("<userdata key=\"activityID\"     value=\"" + SecurityElement.Escape(activityNode.GetAttribute("id")) + "\" />");
        sb.Append("<userdata key=\"activityType\"\tvalue=\"Activity2\" />");
        sb.Append("<userdata key=\"wbsID\"\t\t\t\t\tvalue=\"" + SecurityElement.Escape(Convert.ToString(projectPropsArray.GetValue(2))) + "\" />");
        sb.Append("</tr>");

        return sb;
    }
}
