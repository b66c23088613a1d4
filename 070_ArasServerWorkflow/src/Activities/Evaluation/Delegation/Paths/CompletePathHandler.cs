/*
 * Completes an activity along a named path on behalf of an assignment. It looks up the path's
 * details and builds an XML request naming the activity, the assignment, the path and the
 * comments, with Complete set to 1. It then passes the request to activity evaluation, which
 * writes into the caller's response document. A non-zero fault left in that response is raised as
 * a server exception.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Paths.Getting;
using WorkflowAssignmentDelegationModel = Aras.Workflow.ActivityAssignment;
using WorkflowPathAssignmentActivityModel = Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Paths.CompletePath;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Paths
{
  /// <summary>
  /// Handles the processing of delegated activities for completing tasks.
  /// </summary>
  internal sealed class CompletePathHandler : IActionHandler<WorkflowPathAssignmentActivityModel>
  {
    #region private protected members

    /// <summary>
    /// Represents the action processor used by the <typeparamref name="CompletePathHandler"/> class to process actions.
    /// </summary>
    private readonly IActionProcessor _actionProcessor;

    #endregion


    #region Constructors

    public CompletePathHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    #endregion Constructors

    #region public methods

    public void Invoke(WorkflowPathAssignmentActivityModel action)
    {
      // The lookup runs even when no path name is given, but its result is used only inside the
      // branch below.
      var completePath = this._actionProcessor.Process(new GetPathToComplete(action.Activity.Id, action.PathToComplete));

      // With no path name, the method does nothing further and returns normally.
      if (action.PathToComplete != null)
      {
        var completePathDom = CreateCompletePathDom(completePath, action.Activity, action.Assignment, action.Comments);

        // Evaluation writes its outcome into ResponseDom, so the fault check must come after this
        // call.
        this._actionProcessor.Process(new EvaluateActivity(completePathDom, action.ResponseDom));

        // This turns a non-zero SOAP fault into an exception, so the failure reaches the caller as
        // an exception and not only inside the response document.
        if (Soap.HasNonZeroFault(action.ResponseDom))
          throw new InnovatorServerException(action.ResponseDom);
      }
    }

    /// <summary>
    /// Creates an XML document representing a complete path with assignment and activity information.
    /// </summary>
    /// <param name="pathToCompleteInfo">Information for activity path to complete.</param>
    /// <returns>An XML document with the created path.</returns>
    private static XmlDocument CreateCompletePathDom(PathToCompleteInfo pathToCompleteInfo, WorkflowProcessActivity activity, WorkflowAssignmentDelegationModel currentAssignment, string comments)
    {
      // The activity and assignment ids are placed by string concatenation. The path text and the
      // comments are set afterwards through the DOM. Variables, Tasks, DelegateTo and
      // Authentication stay empty.
      var pathToCompleteDom = BaseXml.CreateNewXMLDocument(
              "<Item>" +
              "\t<Activity>" + activity.Id + "</Activity>" +
              "\t<ActivityAssignment>" + currentAssignment.Id + "</ActivityAssignment>" +
              "\t<Variables/>" +
              "\t<Tasks/>" +
              "\t<Paths><Path /></Paths>" +
              "\t<DelegateTo/>" +
              "\t<Comments/>" +
              "\t<Authentication/>" +
              "\t<Complete>1</Complete></Item>");
      // The template holds exactly one Path element under Paths, so this lookup finds that
      // element.
      var pathElement = (XmlElement)pathToCompleteDom.SelectSingleNode("//Paths/Path");
      // The path's text comes from the lookup result, and its four attributes are copied as
      // strings from the same result.
      pathElement.InnerText = pathToCompleteInfo.PathToComplete;
      pathElement.SetAttribute("id", pathToCompleteInfo.Id);
      pathElement.SetAttribute("is_default", pathToCompleteInfo.IsDefault);
      pathElement.SetAttribute("target_activity", pathToCompleteInfo.TargetActivity);
      pathElement.SetAttribute("is_override", pathToCompleteInfo.IsOverride);
      ((XmlElement)pathToCompleteDom.SelectSingleNode("//Comments")).InnerText = comments;
      // Only the Path element and Comments are filled in beyond the template.
      return pathToCompleteDom;
    }

    #endregion public methods
  }
}
