/*
 * Distinguishes the Post and Pre kinds of workflow map path method.
 */
namespace Aras.Server.Workflow.Abstractions.Internal
{
    public enum TypeOfWorkflowMapPathMethod
    {
        Post,
        Pre
    }
}
