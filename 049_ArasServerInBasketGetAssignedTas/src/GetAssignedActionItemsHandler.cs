/*
 * Collects grid rows for the FMEA actions assigned to a user. It fetches the actions, skips those
 * with an actual date, looks up each remaining action's workflow or project source, and renders a
 * row for each action that has one.
 */
using System.Text;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.InBasket.GetAssignedTasksInternal {
  internal sealed class GetAssignedActionItemsHandler : IActionHandler<GetAssignedActionItems, string?> {
    private readonly IActionProcessor _actionProcessor;
    public GetAssignedActionItemsHandler(IActionProcessor actionProcessor) {
      _actionProcessor = actionProcessor;
    }
    public string? Invoke(GetAssignedActionItems action) {
      string? userId = action.UserID;
      string inBasketViewMode = action.InBasketViewMode;
      XmlDocument responseDom = action.ResponseDom;
      Aras.IOM.Item actAssignItemsOuterResult = _actionProcessor.Process(new GetFMEAActions(userId, inBasketViewMode));
      // An empty result is not treated as a fault here; only other errors set the fault on
      // responseDom and return an empty string.
      if (actAssignItemsOuterResult.isError() && !actAssignItemsOuterResult.isEmpty()) {
        Soap.SetErrorMessage(responseDom, FaultCodes.Aras_GeneralServerFault,
            actAssignItemsOuterResult.getErrorString());
        return string.Empty;
      }
      StringBuilder actAssignItemsXml = new StringBuilder();
      int index = 0;
      for (int count = actAssignItemsOuterResult.getItemCount(); index < count; index++) {
        Aras.IOM.Item actAssign = actAssignItemsOuterResult.getItemByIndex(index);
        // Any milestone_actual_date value skips the action, even an empty string; only actions
        // without that property get a row.
        if (actAssign.getProperty("milestone_actual_date") != null)
          continue;
        var (wfProj, wfProjType, wfProjId, partNumber) = _actionProcessor.Process(new GetWfProjAttributes(actAssign.getID()));
        // An action gets a row only when its source id or its source type is non-empty.
        if (!string.IsNullOrEmpty(wfProjId) || !string.IsNullOrEmpty(wfProjType))
          actAssignItemsXml.Append(_actionProcessor.Process(new GetAssignActionXmlForGrid(wfProj, wfProjType, wfProjId, partNumber, actAssign)));
      }
      return actAssignItemsXml.ToString();
    }
  }
}
