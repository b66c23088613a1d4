/*
 * Copies the Activity EMail relationships of an original activity onto a cloned activity node. It
 * reads the original's rows through GetActivityEmailsToCopyDataSet. For each row it creates a new
 * relationship under the cloned activity pointing at the same related item, in the given response
 * document. It then copies sort_order and fills the remaining non-system properties from the
 * current row.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning.DataAccess;
namespace Aras.Server.Workflow.Activities.Cloning
{
    internal sealed class CopyAcitvityEmailsHandler : IActionHandler<CopyAcitvityEmails>
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly IActionProcessor _actionProcessor;
        private readonly IItemTypeModule _itemTypeModule;

        public CopyAcitvityEmailsHandler(
            ICacheItemType cacheItemType,
            IActionProcessor actionProcessor,
            IItemTypeModule itemTypeModule)
        {
            _cacheItemType = cacheItemType;
            _actionProcessor = actionProcessor;
            _itemTypeModule = itemTypeModule;
        }

        public void Invoke(CopyAcitvityEmails action)
        {
            var activityEmailItemType = _cacheItemType.GetItemType(CriteriaType.Name, "Activity Email");
            var activityEmails = _actionProcessor.Process(
                new GetActivityEmailsToCopyDataSet(activityEmailItemType, action.OriginalActivityId));

            // The data set is walked as a cursor; with no rows the loop body never runs and
            // nothing is added to the clone.
            while (!activityEmails.Eof)
            {
                var activityRelatedId = activityEmails.GetValue<string>("related_id");
                var newActivityEmail = _itemTypeModule.CreateNewRelationship(
                    "Activity EMail", action.ClonedActivity, activityRelatedId, action.ResponseDom);

                // The indexer's null default makes a missing or null sort_order come out as null
                // instead of throwing.
                var sortOrder = activityEmails["sort_order", null]?.ToString();
                XmlItem.SetItemProperty(newActivityEmail, "sort_order", sortOrder);

                // The fill reads the row the cursor currently points at, so it must run before
                // MoveNext.
                _actionProcessor.Process(new FillNodeWithNonSystemProps(
                    (InnovatorDataSet)activityEmails, activityEmailItemType, newActivityEmail));
                // MoveNext has to stay at the end of the loop; without it Eof would never become
                // true.
                activityEmails.MoveNext();
            }
        }
    }
}
