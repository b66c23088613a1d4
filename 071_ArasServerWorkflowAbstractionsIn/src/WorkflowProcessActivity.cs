/*
 * Holds an activity's values as read-only properties set once by the constructor, plus two state
 * checks derived from State. ClonedAs is a settable link and the only member that can change after
 * construction.
 */
namespace Aras.Server.Workflow.Abstractions.Internal
{
    public class WorkflowProcessActivity
    {
        public string Id { get; }
        public string Name { get; }
        public string State { get; }
        public string Subflow { get; }
        public string ManagedById { get; }
        public string EscalateTo { get; }
        public bool WaitForAllVotes { get; }
        public bool WaitForAllInputs { get; }
        public bool CanDelegate { get; }
        public bool CanRefuse { get; }
        public bool IsStart { get; }
        public bool IsEnd { get; }
        public bool IsAuto { get; }
        /// <summary>
        /// The comparison is ordinal and case-sensitive, so a State of "active" gives false; a null
        /// State gives false for both checks.
        /// </summary>
        public bool IsActive => string.Equals(State, "Active", System.StringComparison.Ordinal);
        public bool IsClosed => string.Equals(State, "Closed", System.StringComparison.Ordinal);

        // if activity has some clone, then property contains activity which is clone of our activity
        public WorkflowProcessActivity ClonedAs { get; set; }

        /// <summary>
        /// All thirteen values are stored as given; ClonedAs is not set here and stays null until
        /// assigned.
        /// </summary>
        public WorkflowProcessActivity(string id,
            string name,
            string state,
            string subflow,
            string managedById,
            string escalateTo,
            bool waitForAllVotes,
            bool waitForAllInputs,
            bool canDelegate,
            bool canRefuse,
            bool isStart,
            bool isEnd,
            bool isAuto)
        {
            Id = id;
            Name = name;
            State = state;
            Subflow = subflow;
            ManagedById = managedById;
            EscalateTo = escalateTo;
            WaitForAllVotes = waitForAllVotes;
            WaitForAllInputs = waitForAllInputs;
            CanDelegate = canDelegate;
            CanRefuse = canRefuse;
            IsStart = isStart;
            IsEnd = isEnd;
            IsAuto = isAuto;
        }
    }
}
