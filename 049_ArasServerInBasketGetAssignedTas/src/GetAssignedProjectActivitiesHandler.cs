/*
 * Builds grid XML text for the project activities assigned to a user. It loads active project
 * properties keyed by project number and expands the user into all of their identities. It then
 * gets the matching Activity2 items through GetActivity2Items and loads their assignment rows in
 * one query to find assignee names. Each activity whose project number is a key of the properties
 * gets one GetAssignProjectActivitiesXmlForGrid fragment, and the fragments are joined into the
 * result.
 */
namespace Aras.Server.InBasket.GetAssignedTasksInternal;
#nullable enable
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Security;
using System.Linq;
using System.Text;
using System.Xml;

internal sealed class GetAssignedProjectActivitiesHandler(IDatabase db, IGetItem getItem, ICacheIdentity cacheIdentity, IActionProcessor actionProcessor, ISessionI18nProvider sessionI18NProvider) : IActionHandler<GetAssignedProjectActivities, string>
{
    private readonly IDatabase _db = db;
    private readonly IGetItem _getItem = getItem;
    private readonly ICacheIdentity _cacheIdentity = cacheIdentity;
    private readonly IActionProcessor _actionProcessor = actionProcessor;
    private readonly ISessionI18nProvider _sessionI18NProvider = sessionI18NProvider;

    public string Invoke(GetAssignedProjectActivities action)
    {
        var userId = action.UserID;
        var inase2InBasketViewMode = action.InBasketViewMode;
        var startDatePattern = action.StartDatePattern;
        var endDatePattern = action.EndDatePattern;
        var outDom = action.OutDom;
        // The dictionary's keys become the project filter for the Activity2 query. Each value is
        // handed with its activity to the grid rendering.
        var projPropertiesList = _actionProcessor.Process(new SelectActiveProjectsProps());
        var identityManager = IdentitiesManager.Create(_db.InnDatabase, _cacheIdentity, userId);
        // A preformatted quoted SQL list, used in both the Activity2 query and the related_id
        // condition of the assignment query.
        var inboxItemsSqlIdList = identityManager.AllIdentitiesSqlList;
        var resI = _actionProcessor.Process(new GetActivity2Items(inboxItemsSqlIdList, inase2InBasketViewMode, projPropertiesList.Keys.ToArray()));
        // With no activities the fault goes into outDom and the empty string is returned. An empty
        // return alone does not show whether this happened.
        if (resI.Count == 0)
        {
            Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, "No items of type Activity2 found");
            return string.Empty;
        }

        // The ids are collected so all assignments load in a single query rather than one per
        // activity.
        var activity2Ids = new string[resI.Count];
        for (var i = 0; i < resI.Count; i++)
        {
            var itm = (XmlElement)resI[i]!;
            activity2Ids[i] = BaseXml.GetNodeElement(itm, "id");
        }

        var qryA = BaseXml.CreateNewXMLDocument();
        var resA = BaseXml.CreateNewXMLDocument();
        qryA.LoadXml(
            "<Item type='Activity2 Assignment' action='get' select='related_id(keyed_name),source_id'>"
            + "<source_id condition='in'>'" + string.Join("','", activity2Ids) + "'</source_id>"
            + "<related_id condition='in'>" + inboxItemsSqlIdList + "</related_id>"
            + "</Item>");
        _getItem.GetItem(qryA, resA);

        var strBuilder = new StringBuilder();
        var locale = _sessionI18NProvider.GetSessionI18nContext().GetLocale();
        foreach (var itm in resI.OfType<XmlElement>())
        {
            var projectNumber = BaseXml.GetNodeElement(itm, "proj_num");
            if (!string.IsNullOrEmpty(projectNumber) && projPropertiesList.TryGetValue(projectNumber, out var arrProps))
            {
                // Takes the Identity keyed_name from the first assignment of this activity in
                // document order. Any further assignments are ignored, and with none the value
                // passed on is null.
                var resAs = (XmlElement?)resA.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]"
                    + "/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]"
                    + "/Result/Item[@type='Activity2 Assignment' and source_id='" + BaseXml.GetNodeElement(itm, "id") + "']"
                    + "/related_id/Item[@type='Identity']/keyed_name");
                strBuilder.Append(_actionProcessor.Process(new GetAssignProjectActivitiesXmlForGrid(itm, resAs,
                    startDatePattern, endDatePattern, locale, arrProps)));
            }
        }

        // The fragments are concatenated with no wrapping element. If every activity was skipped,
        // the result is empty with no error set.
        return strBuilder.ToString();
    }
}
