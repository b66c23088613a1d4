namespace Aras.Workflow
{
    /// <summary>
    /// A path of a workflow process, leading from the activity SourceId to the activity RelatedId.
    /// </summary>
    public class WorkflowProcessPath
    {
        public WorkflowProcessPath(string id, string name, string sourceId, string relatedId,
            bool isDefault, bool isComplete, bool isOverride)
        {
            Id = id;
            Name = name;
            SourceId = sourceId;
            RelatedId = relatedId;
            IsDefault = isDefault;
            IsComplete = isComplete;
            IsOverride = isOverride;
        }

        public string Id { get; }
        public string Name { get; }
        public string SourceId { get; }
        public string RelatedId { get; }
        public bool IsDefault { get; }
        public bool IsComplete { get; }
        public bool IsOverride { get; }
    }
}
