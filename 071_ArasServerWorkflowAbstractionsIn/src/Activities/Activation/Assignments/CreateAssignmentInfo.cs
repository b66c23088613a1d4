/*
 * Carries the values for creating one assignment: ids, an escalation target, an all-members flag
 * and a voting weight.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments;

public sealed record CreateAssignmentInfo(
  string Id,
  string EscalateTo,
  string RelatedId,
  bool ForAllMembers,
  int VotingWeight);
