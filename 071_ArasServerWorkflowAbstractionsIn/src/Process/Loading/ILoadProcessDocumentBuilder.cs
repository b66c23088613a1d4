/*
 * Collects activities and transitions through the append calls, and Build then returns the result
 * as one string.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Process.Loading
{
    public interface ILoadProcessDocumentBuilder
    {
        void AppendActivity(ActivityInfo activity);
        void AppendTransition(TransitionInfo transition);
        string Build();
    }
}
