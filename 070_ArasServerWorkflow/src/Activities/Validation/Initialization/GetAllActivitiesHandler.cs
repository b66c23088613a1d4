/*
 * Builds the validation list of activities for one workflow process. It first reads the ids of the
 * process's activities as a data set, then loads each activity in full through a separate
 * GetActivity action and wraps it for validation.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Initialization;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Initialization.DataAccess;

namespace Aras.Server.Workflow.Activities.Validation.Initialization
{
    internal sealed class GetAllActivitiesHandler : IActionHandler<GetAllActivities, List<ActivityValidationWrap>>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetAllActivitiesHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        #region Implementation of IHandler<GetAllActivities,List<ActivityValidationWrap>>

        public List<ActivityValidationWrap> Invoke(GetAllActivities action)
        {
            // Stays null when the data set has no rows, so a process with no activities gives
            // callers null rather than an empty list.
            List<ActivityValidationWrap> result = null;

            var activities = _actionProcessor.Process<IInnovatorDataSet>(new GetAllProcessActivitiesDataSet(action.ProcessId));

            //fill in activities
            if (!activities.Eof)
            {
                result = new List<ActivityValidationWrap>();

                // Rewinds to the first row before walking. Each pass loads one activity by its
                // "id" column and then advances, and the loop ends when Eof turns true.
                activities.MoveFirst();
                while (!activities.Eof)
                {
                    var workflowProcessActivity = _actionProcessor
                        .Process<WorkflowProcessActivity>(new Abstractions.Internal.Activities.GetActivity(activities.GetValue<string>("id")));
                    result.Add(new ActivityValidationWrap(workflowProcessActivity));

                    activities.MoveNext();
                }
            }

            return result;
        }

        #endregion
    }
}
