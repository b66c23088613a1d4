/*
 * Bundles an existing ActivityAssignment with a path name, comments and a disable flag as a
 * read-only action. Unlike the add and get requests, it implements the non-generic IAction, so it
 * declares no result type.
 */
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Assignments;

public sealed class CloseActivityAssignment : IAction
{
    public CloseActivityAssignment(
        ActivityAssignment activityAssignment,
        string pathName,
        string comments,
        bool disableAssignment
    )
    {
        ActivityAssignment = activityAssignment;
        PathName = pathName;
        Comments = comments;
        DisableAssignment = disableAssignment;
    }

    public ActivityAssignment ActivityAssignment { get; }

    public string PathName { get; }

    public string Comments { get; }

    public bool DisableAssignment { get; }
}
