using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal
{
    /// <summary>
    /// This is the Internal class for PathValidationWrap.
    /// </summary>
    public class PathValidationWrap : WorkflowProcessPath
    {
        /// <summary>
        /// Every value is passed through to the WorkflowProcessPath base constructor unchanged,
        /// with no checks added here.
        /// </summary>
        public PathValidationWrap(string id, string name, string sourceId, string relatedId, bool isDefault, bool isComplete, bool isOverride) : base(id, name, sourceId, relatedId, isDefault, isComplete, isOverride)
        { }
    }
}
