/*
 * Wraps an existing workflow activity for validation by copying its identity, state and flags into
 * a new activity, then adds an iteration counter starting at zero and a mapped index starting at
 * -1.
 */
namespace Aras.Server.Workflow.Abstractions.Internal
{
    public class ActivityValidationWrap: WorkflowProcessActivity
    {
        public int IterationNumber { get; set; }

        public int MappedIndex { get; set; }

        /// <summary>
        /// Reads every base argument from the given activity, so passing null throws before the
        /// base constructor runs.
        /// </summary>
        public ActivityValidationWrap(WorkflowProcessActivity activity):
            base(activity.Id, activity.Name, activity.State, activity.Subflow, activity.ManagedById, activity.EscalateTo, activity.WaitForAllVotes,activity.WaitForAllInputs,
            activity.CanDelegate, activity.CanRefuse, activity.IsStart, activity.IsEnd, activity.IsAuto)
        {
            this.IterationNumber = 0;
            this.MappedIndex = -1;
        }
    }
}
