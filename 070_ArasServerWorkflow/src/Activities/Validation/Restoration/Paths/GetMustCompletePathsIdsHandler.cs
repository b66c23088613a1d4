/*
 * Clones each restoration path onto the activities it maps to and collects the ids of clones that
 * must later be completed. At both ends, the mapped activity's clone is used when one exists, and
 * the mapped activity itself otherwise.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Validation.Restoration.Paths
{
    internal sealed class GetMustCompletePathsIdsHandler : IActionHandler<GetMustCompletePathsIds, List<string>>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetMustCompletePathsIdsHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        #region Implementation of IHandler<GetMustCompletePathsIds,List<string>>

        public List<string> Invoke(GetMustCompletePathsIds action)
        {
            var validation = action.ProcessValidation;
            var pathsIdsMustComplete = new List<string>();
            foreach (var path in action.RestorationPaths)
            {
                //work with source activity
                var isActivityClosed = false;
                // Both ends must be found by FindMappedActivity, since the results are used
                // without null checks.
                var sourceActivity = validation.FindMappedActivity(path.SourceId);
                var clonedSourceId = (string)null;
                if (sourceActivity.ClonedAs == null)
                {
                    clonedSourceId = sourceActivity.Id;
                    // The path's own completeness counts only when the source has no clone, so a
                    // path from a cloned source is never listed.
                    isActivityClosed = path.IsComplete;
                }
                else
                {
                    clonedSourceId = sourceActivity.ClonedAs.Id;
                }

                //work with related activity
                var relatedActivity = validation.FindMappedActivity(path.RelatedId);
                var clonedRelatedId = relatedActivity.ClonedAs?.Id ?? relatedActivity.Id;

                var pathId = (string)null;
                // A closed source with no clone is cloned with its permission temporarily set to
                // the default; every other case is cloned directly.
                if (sourceActivity.IsClosed && sourceActivity.ClonedAs == null)
                {
                    pathId = _actionProcessor
                        .Process<string>(new ClonePathWithPermissionsFaked(path, clonedSourceId, clonedRelatedId));
                }
                else
                {
                    pathId = _actionProcessor
                        .Process<string>(new ClonePath(path, clonedSourceId, clonedRelatedId));
                }

                //is path must be completed
                if (isActivityClosed)
                {
                    pathsIdsMustComplete.Add(pathId);
                }
            }
            return pathsIdsMustComplete;
        }

        #endregion
    }
}
