/*
 * Finds the paths of an initialized process validation that lead into a given activity, matching
 * each path's RelatedId to the activity's id by exact ordinal comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Validation.Restoration.Paths
{
    internal sealed class FindIncomingPathsHandler : IActionHandler<FindIncomingPaths, List<WorkflowProcessPath>>
    {
        #region Implementation of IHandler<FindIncomingPaths,List<WorkflowProcessPath>>

        public List<WorkflowProcessPath> Invoke(FindIncomingPaths action)
        {
            var activity = action.Activity;
            var validation = action.ProcessValidation;
            List<WorkflowProcessPath> result = null;

            if (activity != null && validation.IsInited)
            {
                result = validation.Paths.Where(pathItem => String.Equals(pathItem.RelatedId, activity.Id, StringComparison.Ordinal)).ToList();
                // An empty match becomes null, as do a null activity and an uninitialized
                // validation, so callers must handle null rather than an empty list.
                if (result.Count == 0)
                {
                    result = null;
                }
            }

            return result;
        }

        #endregion
    }
}
