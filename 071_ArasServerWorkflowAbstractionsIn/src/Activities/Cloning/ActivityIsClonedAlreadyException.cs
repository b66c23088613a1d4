using Aras.Server.Core;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning;

/// <summary>The activity was cloned before, so it may not be cloned again.</summary>
public class ActivityIsClonedAlreadyException : InnovatorServerException
{
    public ActivityIsClonedAlreadyException(string message) : base(message)
    {
    }
}
