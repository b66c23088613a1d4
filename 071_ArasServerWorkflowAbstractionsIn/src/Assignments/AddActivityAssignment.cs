/*
 * Holds the input for an add-assignment request in read-only properties, each set once by the
 * constructor. Implementing IAction<ActivityAssignment> declares ActivityAssignment as the result
 * type for this request.
 */
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Assignments;

public sealed class AddActivityAssignment : IAction<ActivityAssignment>
{
    public AddActivityAssignment(
        string? sourceId,
        string? relatedId,
        string? escalateTo,
        string votingWeight,
        bool isRequired,
        string? isDisabled
    )
    {
        SourceId = sourceId;
        RelatedId = relatedId;
        EscalateTo = escalateTo;
        VotingWeight = votingWeight;
        IsRequired = isRequired;
        IsDisabled = isDisabled;
    }

    public string? SourceId { get; }

    public string? RelatedId { get; }

    public string? EscalateTo { get; }

    /// <summary>
    /// VotingWeight is the only string here declared non-nullable, while IsDisabled is nullable
    /// text rather than a bool like IsRequired.
    /// </summary>
    public string VotingWeight { get; }

    public bool IsRequired { get; }

    public string? IsDisabled { get; }
}
