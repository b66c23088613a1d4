namespace Aras.DerivedRelationships;

using System.Collections.Generic;

/// <summary>
/// Create conversion task context.
/// </summary>
internal sealed class CreateDerivedRelationshipsConversionTaskContext
{
    /// <summary>
    /// Gets Id of Relationship family.
    /// </summary>
    public string RelationshipFamilyId { get; }

    /// <summary>
    /// Gets ids of departure Families.
    /// </summary>
    public IReadOnlyCollection<string> DepartureIds { get; }

    /// <summary>
    /// Gets or sets created task Id.
    /// </summary>
    public string CreatedConversionTaskId { get; set; }

    /// <summary>
    /// Gets remediation creation date.
    /// </summary>
    public string RemediationCreatedOn { get; }

    /// <summary>
    /// Gets a value indicating whether remediation is auto hooked.
    /// </summary>
    public bool IsAutoRemediation { get; }

    /// <summary>
    /// Values are stored as given without checks; a null departure collection later fails in
    /// string.Join when the task is created.
    /// </summary>
    public CreateDerivedRelationshipsConversionTaskContext(string relationshipFamilyId, IReadOnlyCollection<string> departureIds, string remediationCreatedOn, bool isAutoRemediation)
    {
        RelationshipFamilyId = relationshipFamilyId;
        DepartureIds = departureIds;
        RemediationCreatedOn = remediationCreatedOn;
        IsAutoRemediation = isAutoRemediation;
    }
}
