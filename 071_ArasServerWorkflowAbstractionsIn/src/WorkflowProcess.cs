/*
 * Holds a workflow process's identity, state and ownership references as read-only strings set
 * once in the constructor; nothing here validates or parses them.
 */
namespace Aras.Server.Workflow.Abstractions.Internal
{
    public class WorkflowProcess
    {
        public string Id { get; }
        public string Name { get; }
        public string ProcessOwner { get; }
        public string CreatedById { get; }
        public string LockedById { get; }
        public string State { get; }
        public string SubOf { get; }

        /// <summary>
        /// The parameter order (subOf and state before processOwner) differs from the property
        /// order, so positional callers must follow this signature.
        /// </summary>
        public WorkflowProcess(string id,
            string name,
            string subOf,
            string state,
            string processOwner,
            string createdById,
            string lockedById)
        {
            Id = id;
            Name = name;

            SubOf = subOf;
            State = state;
            ProcessOwner = processOwner;
            CreatedById = createdById;
            LockedById = lockedById;
        }
    }
}
