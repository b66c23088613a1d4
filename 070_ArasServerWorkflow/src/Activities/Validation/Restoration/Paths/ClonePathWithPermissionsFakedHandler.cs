/*
 * Clones a path while the source activity's permission is temporarily switched to the Activity
 * item type's default, then switched back.
 */
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths.Cloning;

namespace Aras.Server.Workflow.Activities.Validation.Restoration.Paths
{
    internal sealed class ClonePathWithPermissionsFakedHandler : IActionHandler<ClonePathWithPermissionsFaked, string>
    {
        private readonly IActionProcessor _actionProcessor;

        public ClonePathWithPermissionsFakedHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public string Invoke(ClonePathWithPermissionsFaked action)
        {
            // The context holds the activity's stored permission id and the default id, both read
            // before any change.
            var fakedPermissionContext = _actionProcessor.Process<FakedPermissionsInfo>(new GetFakedPermissionContext(action.SourceActivityId));
            var pathId = (string)null;
            // When no context comes back, the clone is skipped and null is returned.
            if (fakedPermissionContext != null)
            {
                // The finally block runs the restore even when setting the default or cloning
                // throws. The restore only touches the database when the context is marked faked.
                try
                {
                    _actionProcessor.Process(new SetDefaultPermissions(action.SourceActivityId, fakedPermissionContext));
                    pathId = _actionProcessor.Process(new ClonePath(action.Path, action.SourceActivityId, action.RelatedActivityId));
                }
                finally
                {
                    _actionProcessor.Process(new RestoreFakedPermissions(action.SourceActivityId, fakedPermissionContext));
                }
            }

            return pathId;
        }
    }
}
