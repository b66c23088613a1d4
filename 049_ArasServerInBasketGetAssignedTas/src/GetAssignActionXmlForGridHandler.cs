/*
 * Renders one FMEA action assignment as a grid row: a tr whose id is the item id, nine td cells in
 * the column order the task grid declares, then userdata entries that carry hidden values for the
 * client. Cell text goes inside CDATA sections, and userdata values go in double-quoted
 * attributes.
 */
using System.Globalization;
using System.Text;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.InBasket.Abstractions.Internal;

namespace Aras.Server.InBasket.GetAssignedTasksInternal {
  internal sealed class GetAssignActionXmlForGridHandler : IActionHandler<GetAssignActionXmlForGrid, StringBuilder> {
    private readonly IActionProcessor _actionProcessor;
    private readonly ILogonUserInfo _logonUserInfo;
    private readonly ICacheIdentity _cacheIdentity;
    public GetAssignActionXmlForGridHandler(IActionProcessor actionProcessor, ILogonUserInfo logonUserInfo,
        ICacheIdentity cacheIdentity) {
      _actionProcessor = actionProcessor;
      _logonUserInfo = logonUserInfo;
      _cacheIdentity = cacheIdentity;
    }
    public StringBuilder Invoke(GetAssignActionXmlForGrid action) {
      string wfProj = action.WfProj;
      string wfProjType = action.WfProjType;
      string wfProjId = action.WfProjId;
      string partNumber = action.PartNumber;
      Item actAssign = action.ActAssign;
      var actAssignItemXml = new StringBuilder();
      actAssignItemXml.Append("<tr id='" + actAssign.getID() + "'>");
      var lockedById = actAssign.getProperty("locked_by_id");
      // GetLockData receives the locker id and the current user id; only the second tuple element,
      // the lock image URL, is used for the first cell.
      var lockImageUrl = _actionProcessor.Process(new GetLockData(lockedById, _logonUserInfo.ArasUserId)).Item2;
      actAssignItemXml.Append("<td><![CDATA[<img align='center' src='" + lockImageUrl + "' />]]></td>");
      actAssignItemXml.AppendFormat(CultureInfo.InvariantCulture, "<td><![CDATA[<img align='center' src='{0}' />]]></td>",
          "../images/InBasketAction.svg");
      actAssignItemXml.Append("<td><![CDATA[" + wfProj + "]]></td>");
      var keyedName = actAssign.getProperty("keyed_name");
      // A keyed name of exactly 32 characters gives an empty Activity cell; a 20-character name is
      // shown unchanged.
      actAssignItemXml.Append("<td><![CDATA[" + (keyedName.Length != 32 ? keyedName : string.Empty) + "]]></td>");
      actAssignItemXml.Append("<td><![CDATA[" + actAssign.getProperty("state") + "]]></td>");
      actAssignItemXml.Append("<td><![CDATA[" + actAssign.getProperty("created_on") + "]]></td>");
      actAssignItemXml.Append("<td><![CDATA[" + actAssign.getProperty("milestone_due_date") + "]]></td>");
      // The Instructions column is always empty for action items.
      actAssignItemXml.Append("<td><![CDATA[]]></td>");
      var ownedById = actAssign.getProperty("owned_by_id");
      // Assigned To shows the owner identity's keyed name from the identity cache, or an empty
      // cell when no identity is found.
      var identityInfo = _cacheIdentity.GetIdentityInfo(CriteriaType.Id, ownedById, true);
      actAssignItemXml.Append("<td><![CDATA[" + (identityInfo != null ? identityInfo.KeyedName : string.Empty) + "]]></td>");
      // wfProj, the comment, the name and the part number pass through EscapeXml before going into
      // attribute values; the other userdata values are written as they are.
      actAssignItemXml.Append("<userdata key=\"actionSourceName\"   value=\"" + wfProj.EscapeXml() + "\" />");
      actAssignItemXml.Append("<userdata key=\"actionSourceType\"   value=\"" + wfProjType + "\" />");
      actAssignItemXml.Append("<userdata key=\"actionSourceID\"     value=\"" + wfProjId + "\" />");
      actAssignItemXml.Append("<userdata key=\"assignmentType\"     value=\"action\" />");
      actAssignItemXml.Append("<userdata key=\"itemComments\"       value=\"" + actAssign.getProperty("milestone_comment").EscapeXml() + "\" />");
      actAssignItemXml.Append("<userdata key=\"itemName\"           value=\"" + actAssign.getProperty("milestone_name").EscapeXml() + "\" />");
      actAssignItemXml.Append("<userdata key=\"lockedBy\"           value=\"" + lockedById + "\" />");
      actAssignItemXml.Append("<userdata key=\"attachedID\"         value=\"" + actAssign.getID() + "\" />");
      actAssignItemXml.Append("<userdata key=\"part_number\"        value=\"" + partNumber.EscapeXml() + "\" />");
      // due_date repeats the raw milestone_due_date value that the End Date cell shows.
      actAssignItemXml.Append("<userdata key=\"due_date\"           value=\"" + actAssign.getProperty("milestone_due_date") + "\" />");
      actAssignItemXml.Append("</tr>");
      return actAssignItemXml;
    }
  }
}
