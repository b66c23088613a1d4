/*
 * Finds the Activity2 items an inbox should show for a set of identities, limited to the requested
 * view state and project numbers. An activity matches when it is managed by one of the identities,
 * or when it has an assignment row for one of them that is not Complete. The handler builds the
 * AML get query, runs it through IGetItem and returns the Activity2 Item nodes from the SOAP
 * response.
 */
namespace Aras.Server.InBasket.GetAssignedTasksInternal;
#nullable enable
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Security;
using System;
using System.Globalization;
using System.Linq;
using System.Xml;

internal sealed class GetActivity2ItemsHandler(IDatabase db, IGetItem getItem) : IActionHandler<GetActivity2Items, XmlNodeList>
{
    private readonly IDatabase _db = db;
    private readonly IGetItem _getItem = getItem;

    public XmlNodeList Invoke(GetActivity2Items action)
    {
        var identities = action.Identities;
        var inase2InBasketViewMode = action.InBasketViewMode;
        var projectNumbers = action.ProjectNumbers;
        // The view mode "Both" becomes the two states 'Pending','Active'. Any other mode becomes
        // one quoted value, so "Active" becomes 'Active', with its quotes doubled and XML-escaped.
        var inboxStateCondition = string.Equals(inase2InBasketViewMode, "Both", StringComparison.Ordinal)
            ? "'Pending','Active'"
            : String.Format(CultureInfo.InvariantCulture, "'{0}'",
                System.Security.SecurityElement.Escape(inase2InBasketViewMode?.Replace("'", "''")));
        // Identities is a preformatted, quoted SQL list inserted unchanged into both the subquery
        // and the managed_by_id condition. Project numbers are text, so each has its quotes doubled
        // and is XML-escaped like the state; an empty array yields the single value ''.
        var query = String.Format(
            CultureInfo.InvariantCulture,
            "<Item type='Activity2' action='get' select='status,id,proj_num,keyed_name,"
            + "state,date_start_sched,date_due_sched,locked_by_id,message,managed_by_id'>"
            + "<state condition='in'>{0}</state>"
            + "<OR>"
            + "<id condition='in'>{1}</id>"
            + "<managed_by_id condition='in'>{2}</managed_by_id>"
            + "</OR>"
            + "<proj_num condition='in'>'{3}'</proj_num>"
            + "</Item>",
            inboxStateCondition,
            "(SELECT SOURCE_ID FROM " + _db.InnDatabase.GetTableName("activity2_assignment")
            + " WHERE related_id IN (" + identities + ") AND STATE != 'Complete')",
            identities,
            string.Join("','", projectNumbers.Select(number => System.Security.SecurityElement.Escape(number.Replace("'", "''")))));

        var qryI = BaseXml.CreateNewXMLDocument();
        var resI = BaseXml.CreateNewXMLDocument();
        // LoadXml parses the built string, so the escaping above is what keeps a value containing
        // <, & or a quote from breaking the XML.
        qryI.LoadXml(query);
        _getItem.GetItem(qryI, resI);
        // Envelope and Body are matched by local name in either the SOAP namespace or no
        // namespace. A response with no Result gives an empty list, which callers test with Count.
        return resI.SelectNodes("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]"
            + "/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]"
            + "/Result/Item[@type='Activity2']");
    }
}
