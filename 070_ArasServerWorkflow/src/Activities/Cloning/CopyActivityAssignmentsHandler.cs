/*
 * Copies the enabled Activity Assignment relationships of an original activity onto a cloned
 * activity node, clearing state from the original run. Rows come from GetAssignmentsToCopyDataSet,
 * which already leaves out disabled assignments. Each row becomes a new relationship to the same
 * related item and gets its non-system properties copied. It then has sort_order set and
 * is_disabled and reminders_sent reset to 0. Finally closed_by, closed_on, comments and path are
 * removed.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning.DataAccess;

namespace Aras.Server.Workflow.Activities.Cloning
{
    internal sealed class CopyActivityAssignmentsHandler : IActionHandler<CopyActivityAssignments>
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly IActionProcessor _actionProcessor;
        private readonly IItemTypeModule _itemTypeModule;
        /// <summary>
        /// Serves both as the item type name for the cache lookup and as the relationship name for
        /// CreateNewRelationship.
        /// </summary>
        private const string _activityAssignment = "Activity Assignment";

        public CopyActivityAssignmentsHandler(
            ICacheItemType cacheItemType,
            IActionProcessor actionProcessor,
            IItemTypeModule itemTypeModule)
        {
            _cacheItemType = cacheItemType;
            _actionProcessor = actionProcessor;
            _itemTypeModule = itemTypeModule;
        }

        public void Invoke(CopyActivityAssignments action)
        {
            var activityAssignmentItType = _cacheItemType.GetItemType(
                CriteriaType.Name, _activityAssignment);
            var actAssignments = _actionProcessor.Process(
                new GetAssignmentsToCopyDataSet(activityAssignmentItType, action.OriginalActivityId));

            while (!actAssignments.Eof)
            {
                var relatedId = actAssignments.GetValue<string>("related_id");
                var actAssignment = _itemTypeModule.CreateNewRelationship(
                    _activityAssignment, action.ClonedActivity, relatedId, action.ResponseDom);
                // The fill runs before the overrides below, so the reset values and removals win
                // over whatever the row held.
                _actionProcessor.Process(new FillNodeWithNonSystemProps((InnovatorDataSet)actAssignments, activityAssignmentItType, actAssignment));
                var sortOrder = actAssignments["sort_order", null]?.ToString();
                XmlItem.SetItemProperty(actAssignment, "sort_order", sortOrder);
                // Each copied assignment starts enabled with a reminder count of 0, whatever the
                // original's values were.
                XmlItem.SetItemProperty(actAssignment, "is_disabled", "0");
                XmlItem.SetItemProperty(actAssignment, "reminders_sent", "0");

                // Closing data and the chosen path of the original assignment are not carried into
                // the clone, so it starts unanswered.
                actAssignment.RemoveItemProperty("closed_by");
                actAssignment.RemoveItemProperty("closed_on");
                actAssignment.RemoveItemProperty("comments");
                actAssignment.RemoveItemProperty("path");
                // Advancing last keeps all reads above on the current row.
                actAssignments.MoveNext();
            }
        }
    }
}
