namespace Aras.Workflow
{
    /// <summary>
    /// One row of ACTIVITY_ASSIGNMENT as the workflow engine reads it. VotingWeight and ClosedOn
    /// keep the stored text; null means "not set" and "still open".
    /// </summary>
    public class ActivityAssignment
    {
        /// <summary>
        /// The columns read for an assignment, in the order the constructor takes them.
        /// </summary>
        public static readonly string[] PropertiesToSelect =
            { "id", "path", "related_id", "locked_by_id", "voting_weight", "closed_on", "is_required", "is_disabled" };

        public ActivityAssignment(string id, string path, string relatedId, string lockedById,
            string votingWeight, string closedOn, bool isRequired, bool isDisabled)
        {
            Id = id;
            Path = path;
            RelatedId = relatedId;
            LockedById = lockedById;
            VotingWeight = votingWeight;
            ClosedOn = closedOn;
            IsRequired = isRequired;
            IsDisabled = isDisabled;
        }

        public string Id { get; }
        /// <summary> The id of the path voted for, or null before a vote. </summary>
        public string Path { get; }
        /// <summary> The assigned identity. </summary>
        public string RelatedId { get; }
        public string LockedById { get; }
        public string VotingWeight { get; }
        public string ClosedOn { get; }
        public bool IsRequired { get; }
        public bool IsDisabled { get; }
    }
}
