using System.Collections.Generic;

using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion;

/// <summary>
/// Completes the current activity.
/// </summary>
public sealed class CompleteActivity : IAction
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CompleteActivity"/> action.
    /// </summary>
    public CompleteActivity(
        WorkflowProcessActivity currentActivity,
        ActivityAssignment? currentAssignment,
        List<WorkflowProcessPath> listOfPathsToRun,
        WorkflowProcessValidation workflowProcessValidation)
    {
        // Arguments are stored as given, with no null checks, so a null activity, path list or
        // validation is carried through to whoever handles the action.
        CurrentActivity = currentActivity;
        CurrentAssignment = currentAssignment;
        // The list is kept by reference rather than copied, so paths the caller adds or removes
        // afterwards change what this action will run.
        ListOfPathsToRun = listOfPathsToRun;
        WorkflowProcessValidation = workflowProcessValidation;
    }

    /// <summary>
    /// The current activity.
    /// </summary>
    public WorkflowProcessActivity CurrentActivity { get; }

    /// <summary>
    /// The current assigment.
    /// </summary>
    public ActivityAssignment? CurrentAssignment { get; }

    /// <summary>
    /// List of paths to run.
    /// </summary>
    public List<WorkflowProcessPath> ListOfPathsToRun { get; }

    /// <summary>
    /// The validation process.
    /// </summary>
    public WorkflowProcessValidation WorkflowProcessValidation { get; }
}
