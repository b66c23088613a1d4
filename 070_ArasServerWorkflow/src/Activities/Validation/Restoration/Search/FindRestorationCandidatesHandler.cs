/*
 * Collects activities to restore, starting from the closed ones among the given activities. For
 * each, its entry in the validation's mapped activity list is handed to a FindCandidateIteration
 * action together with one shared result list.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Search;

namespace Aras.Server.Workflow.Activities.Validation.Restoration.Search
{
    internal sealed class FindRestorationCandidatesHandler : IActionHandler<FindRestorationCandidates, List<WorkflowProcessActivity>>
    {
        private readonly IActionProcessor _actionProcessor;
        public FindRestorationCandidatesHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        #region Implementation of IHandler<FindRestorationCandidates,List<WorkflowProcessActivity>>

        public List<WorkflowProcessActivity> Invoke(FindRestorationCandidates action)
        {
            var validation = action.ProcessValidation;
            var fromActivities = action.FromActivities;
            if (validation.IsMapped && fromActivities != null)
            {
                var result = new List<WorkflowProcessActivity>();
                for (int i = 0; i < fromActivities.Count; i++)
                {
                    var fromActivity = fromActivities[i];
                    if (fromActivity.IsClosed)
                    {
                        // The index is used without a range check, so each closed activity passed
                        // in must be present in MappedActivities.
                        var index = WorkflowProcessValidation.FindActivityListIndex(validation.MappedActivities, fromActivity.Id);
                        
                        //process iteration of restore candidates
                        _actionProcessor.Process<WorkflowProcessActivity>
                            (new FindCandidateIteration(validation.MappedActivities[index], result, validation));
                    }
                }

                // The returned list is the one passed to every iteration; each iteration's own
                // return value is discarded.
                return result;
            }
            // Null means the validation is not mapped or no activities were given, while an empty
            // list means none qualified.
            return null;
        }

        #endregion
    }
}
