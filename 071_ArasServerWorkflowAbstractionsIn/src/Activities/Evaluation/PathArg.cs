/*
 * Holds a path's id and name, flags three reserved path names by exact, case-sensitive match, and
 * compares itself with a WorkflowProcessPath.
 */
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

public sealed record PathArg(string Id, string Name) : IEquatable<WorkflowProcessPath>
{
  public bool IsDelegate => "Delegate".Equals(Name, StringComparison.Ordinal);
  public bool IsEscalation => "Escalate".Equals(Name, StringComparison.Ordinal);
  public bool IsRefuse => "Refuse".Equals(Name, StringComparison.Ordinal);

  public bool Equals(WorkflowProcessPath other)
  {
    // Either test is enough: ids must match exactly, while names match ignoring case.
    return string.Equals(other.Id, Id, StringComparison.Ordinal) || string.Equals(other.Name, Name, StringComparison.OrdinalIgnoreCase);
  }
}
