/*
 * Builds the In Basket task grid as one XML table string and stores it in the SOAP response. It
 * reads the flags and the view mode from the request, gets date patterns, then appends rows from
 * the workflow, project and action-item handlers in that fixed order. Each kind of row is added
 * only when its flag is exactly "1". Those handlers share outDom, so any fault they set goes back
 * with the response.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.InBasket.Abstractions.Internal;
using Aras.Server.InBasket.GetAssignedTasksInternal;
namespace Aras.Server.InBasket {
  internal sealed class GetAssignedTasksHandler : IActionHandler<Abstractions.Internal.GetAssignedTasks> {
    private readonly ILogonUserInfo _logonUserInfo;
    private readonly IActionProcessor _actionProcessor;
    public GetAssignedTasksHandler(ILogonUserInfo logonUserInfo, IActionProcessor actionProcessor) {
      _logonUserInfo = logonUserInfo;
      _actionProcessor = actionProcessor;
    }
    public void Invoke(Abstractions.Internal.GetAssignedTasks action) {
      XmlDocument inDom = action.InDom;
      XmlDocument outDom = action.OutDom;
      // The XPath matches only a params element that has all four flag children, so the later
      // SelectSingleNode calls cannot return null; without one, the method returns and writes
      // nothing to outDom.
      XmlNode xmlParams = inDom.SelectSingleNode("//params[workflowTasks and projectTasks and actionTasks and inBasketViewMode]");
      if (xmlParams == null)
        return;
      var workflowTasks = xmlParams.SelectSingleNode("workflowTasks").InnerText;
      var projectTasks = xmlParams.SelectSingleNode("projectTasks").InnerText;
      var actionTasks = xmlParams.SelectSingleNode("actionTasks").InnerText;
      var inBasketViewMode = xmlParams.SelectSingleNode("inBasketViewMode").InnerText;
      // userID is optional: when the element is missing or holds only whitespace, the logged-on
      // user's id is used.
      string? userId = xmlParams.SelectSingleNode("userID")?.InnerText;
      if (string.IsNullOrWhiteSpace(userId)) {
        userId = _logonUserInfo.ArasUserId;
      }
      // The nine header cells and the nine column definitions below follow the same order as the
      // nine td cells of each action-item row.
      StringBuilder tableTasks = new StringBuilder("<table draw_grid=\"true\" delim=\"|\" enablehtml=\"false\">");
      tableTasks.Append("<thead><th></th><th><![CDATA[Type]]></th><th><![CDATA[Workflow/Project]]></th><th><![CDATA[Activity]]></th><th><![CDATA[Status]]></th><th><![CDATA[Start Date]]></th><th><![CDATA[End Date]]></th><th><![CDATA[Instructions]]></th><th><![CDATA[Assigned To]]></th></thead>");
      string dateFormat, dateInputFormat, currentLocale;
      // The columns need date patterns first; a server exception becomes a general fault with its
      // message, and no table is written.
      try {
        (dateFormat, dateInputFormat, currentLocale) = _actionProcessor.Process(new GetDatePatterns(projectTasks));
      }
      catch (InnovatorServerException innovatorEx) {
        Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, innovatorEx.Message);
        return;
      }
      // Placeholder {0} is the input format of Start Date and {2} that of End Date; both date
      // columns share the locale in {1}.
      tableTasks.AppendFormat(CultureInfo.InvariantCulture, "<columns><column width='30' edit='NOEDIT' align='left' colname='L' order='0' /><column width='50' edit='NOEDIT' align='left' order='1' /><column width='205' edit='NOEDIT' align='left' order='2' /><column width='200' edit='NOEDIT' align='left' order='3' /><column width='70' edit='NOEDIT' align='middle' order='4' /><column width='80' edit='NOEDIT' align='middle' order='5' sort='DATE' inputformat='{0}' locale='{1}' bgInvert='false' TEXTCOLORINVERT='true'/><column width='80' edit='NOEDIT' align='middle' order='6' sort='DATE' inputformat='{2}' locale='{1}' bgInvert='false' TEXTCOLORINVERT='true'/><column width='270' edit='NOEDIT' align='left' order='7' /><column width='100' edit='NOEDIT' align='left' order='8' /></columns>",
          dateFormat, currentLocale, dateInputFormat);
      if (string.Equals(workflowTasks, "1", StringComparison.Ordinal)) {
        tableTasks.Append(_actionProcessor.Process(new GetAssignedWorkflowActivities(inDom, outDom)));
        // Any fault from the workflow step drops the partial table; when HasZeroFault also holds,
        // the code is first set to the general server fault.
        if (Soap.HasAnyFault(outDom)) {
          if (Soap.HasZeroFault(outDom))
            Soap.SetFaultCode(outDom, FaultCodes.Aras_GeneralServerFault);
          return;
        }
      }
      if (string.Equals(projectTasks, "1", StringComparison.Ordinal)) {
        tableTasks.Append(_actionProcessor.Process(new GetAssignedProjectActivities(inBasketViewMode, userId, dateFormat, dateInputFormat, outDom)));
      }
      if (string.Equals(actionTasks, "1", StringComparison.Ordinal)) {
        tableTasks.Append(_actionProcessor.Process(new GetAssignedActionItems(inBasketViewMode, userId, outDom)));
      }
      tableTasks.Append("</table>");
      XmlElement xmlElementProjectTasksItem = outDom.CreateElement("Item");
      // Assigning InnerText stores the whole table as escaped text of one Item element under the
      // node that MakeBordersImplementation returns.
      Soap.MakeBordersImplementation(outDom).AppendChild(xmlElementProjectTasksItem).InnerText = tableTasks.ToString();
    }
  }
}
