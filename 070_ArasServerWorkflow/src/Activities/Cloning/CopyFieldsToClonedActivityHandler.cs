/*
 * Copies the field values of an original activity onto its cloned node, and refuses an original
 * that has already been cloned. It reads the original's row with GetActivitiyFieldsToCopyDataSet
 * and throws ActivityIsClonedAlreadyException when cloned_as is set. Otherwise it copies the
 * non-system properties into the clone and then drops the two date fields.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning.DataAccess;

namespace Aras.Server.Workflow.Activities.Cloning
{
    internal sealed class CopyFieldsToClonedActivityHandler : IActionHandler<CopyFieldsToClonedActivity>
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly IActionProcessor _actionProcessor;
        private readonly IErrorLookup _errorLookup;

        public CopyFieldsToClonedActivityHandler(ICacheItemType cacheItemType, IActionProcessor actionProcessor, IErrorLookup errorLookup)
        {
            _cacheItemType = cacheItemType;
            _actionProcessor = actionProcessor;
            _errorLookup = errorLookup;
        }

        public void Invoke(CopyFieldsToClonedActivity action)
        {
            var clonedActivity = action.ClonedActivity;
            var activityItemType =_cacheItemType.GetItemType(CriteriaType.Name, "Activity");
            var actFields = _actionProcessor.Process(
                new GetActivitiyFieldsToCopyDataSet( activityItemType, action.OriginalActivityId));

            // A non-null cloned_as means the original already points at a clone, which is the
            // column SetActivityClonedAs writes. The check runs before anything is copied, so a
            // rejected call leaves the clone node unchanged.
            if (!actFields.IsNull("cloned_as"))
            {
                throw ServerExceptionFactory.Create(_errorLookup, typeof(ActivityIsClonedAlreadyException));
            }

            _actionProcessor.Process(new FillNodeWithNonSystemProps((InnovatorDataSet)actFields, activityItemType, clonedActivity));
            // active_date and closed_date are removed after the fill, so the clone carries no
            // activation or closing time from the original.
            clonedActivity.RemoveItemProperty("active_date");
            clonedActivity.RemoveItemProperty("closed_date");
        }
    }
}
