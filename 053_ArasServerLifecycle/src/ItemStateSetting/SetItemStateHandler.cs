/*
 * Moves a set of items of one item type into a new lifecycle state, or clears their state when no
 * state id is given. It resolves the state from the lifecycle cache and then dispatches, in order,
 * date validation, the database update, relationship behavior handling and state-change emails.
 * When the state names a workflow, it also starts that workflow, and every step works on the same
 * id list.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.Emails;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.RelationshipsHandling;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.UpdateItemsState;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.Versioning.Validators;
using Aras.Server.Workflow;

namespace Aras.Server.Lifecycle.ItemStateSetting {
    internal sealed class SetItemStateHandler : IActionHandler<SetItemState> {
        private readonly ICacheLifecycle _cacheLifecycle;
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;

        public SetItemStateHandler(
            ICacheLifecycle cacheLifecycle,
            IErrorLookup errorLookup,
            IActionProcessor actionProcessor) {
            _cacheLifecycle = cacheLifecycle;
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(SetItemState action) {
            ItemTypeInfo itemTypeDef = action.ItemTypeDef;
            IList<string> idlist = action.Idlist;
            string transitionId = action.TransitionId;
            string newStateId = action.NewStateId;
            SetItemStateInstructions instructions = action.Instructions;
            string itemTypeName = itemTypeDef.Name;

            LifeCycleStateInfo lifeCycleState;
            // An empty id is normalised to null so the emails step receives null rather than an
            // empty string, and an empty state object is used without consulting the cache.
            if (string.IsNullOrEmpty(newStateId)) {
                newStateId = null;
                lifeCycleState = LifeCycleStateInfo.CreateEmpty();
            } else {
                lifeCycleState = _cacheLifecycle.GetLCSInfo(newStateId);
                // A state id unknown to the cache aborts the whole operation with a not-found
                // error before any validation or update runs.
                if (lifeCycleState == null) {
                    throw ItemNotFoundException.Create(_errorLookup, new FailedItemDetails("Life Cycle State", CriteriaType.Id, newStateId));
                }
            }

            // Validation runs first, so a failed date check throws before any row is updated or
            // any email is sent.
            _actionProcessor.Process(new ValidateDates(itemTypeDef, idlist, lifeCycleState));
            _actionProcessor.Process(new UpdateItemsStateInDb(itemTypeDef, idlist, lifeCycleState, instructions));
            _actionProcessor.Process(new UpdateRelationshipsBehaviorAndRelatedId(itemTypeDef, idlist, lifeCycleState));
            _actionProcessor.Process(new SendOnStateChangeEmails(newStateId, transitionId, itemTypeName, idlist));

            // The workflow is started only after the state, relationships and emails have been
            // handled, and only when the state names one.
            if (!string.IsNullOrEmpty(lifeCycleState.Workflow)) {
                _actionProcessor.Process(new StartWorkflowByMapId(itemTypeDef, idlist, lifeCycleState.Workflow));
            }
        }
    }
}
