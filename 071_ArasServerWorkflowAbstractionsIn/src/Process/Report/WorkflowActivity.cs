/*
 * Minimal immutable report row for an activity, holding an id, a name and a state, all strings,
 * with no parsing or validation of State.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Process.Report
{
    public sealed class WorkflowActivity
    {
        public WorkflowActivity(string id, string name, string state)
        {
            this.Id = id;
            this.Name = name;
            this.State = state;
        }

        public string Id {
            get;
        }

        public string Name {
            get;
        }

        public string State {
            get;
        }
    }
}
