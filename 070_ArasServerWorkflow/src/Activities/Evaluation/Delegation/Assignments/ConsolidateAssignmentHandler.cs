/*
 * Decides how a delegated assignment is consolidated on an activity. It first asks whether the
 * activity requires consolidation at all, then tries the not-closed path, and tries the closed
 * path only if that fails. Every check and write goes through the shared action processor, so this
 * handler keeps no state of its own.
 */
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments
{
  /// <summary>
  /// Represents a handler for consolidation activity assignments.
  /// </summary>
  internal sealed class ConsolidateAssignmentHandler : IActionHandler<ConsolidateAssignment, ConsolidationResult>
  {
    #region private protected members

    /// <summary>
    /// Represents the action processor used by the <typeparamref name="ConsolidateAssignmentHandler"/> class to process actions.
    /// </summary>
    private readonly IActionProcessor _actionProcessor;

    #endregion


    #region Constructors

    public ConsolidateAssignmentHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    #endregion Constructors

    #region public methods

    public ConsolidationResult Invoke(ConsolidateAssignment action)
    {
      var consolidated = false;

      // When the activity does not require consolidation, neither attempt runs and the result
      // reports false with no path.
      if (_actionProcessor.Process(new CheckActivityRequiresConsolidation(action.ActivityId)))
      {
        consolidated = _actionProcessor.Process(new TryConsolidateNotClosedAssignment(action.ActivityId, action.AssignmentId, action.DelegateTo));

        if (!consolidated)
        {
          // The closed attempt's result, with its path and voting flags, is returned unchanged.
          // Comments are passed only to this attempt.
          return _actionProcessor.Process(new TryConsolidateClosedAssignment(action.ActivityId, action.AssignmentId, action.DelegateTo, action.Comments));
        }
      }

      // Reached in two cases: consolidation is not required (false), or the not-closed attempt
      // succeeded (true). In both, the path is null and both flags are false.
      return new ConsolidationResult(consolidated, null, false, false);
    }

    #endregion public methods
  }
}
