/*
 * Promotes the items matched by an item criteria to a named lifecycle state. It first resolves the
 * items and, for each one, the transition that leads from its current state to the target state.
 * Then it runs the calls in a fixed order: the item type's before-promote event, the change
 * tracker's before action, then for each transition its pre methods, the state change and its post
 * methods. After that come the change tracker's after action and the item type's after-promote
 * event. The before and after calls share the same XML argument document and action state.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal;
using Aras.Server.Lifecycle.Common;
using Aras.Server.Lifecycle.ItemPromotion.ChangeTrackerActions;
using Aras.Server.Lifecycle.ItemPromotion.ItemTypeEvents;
using Aras.Server.Lifecycle.ItemPromotion.Transition;

namespace Aras.Server.Lifecycle.ItemPromotion
{
  /// <summary>
  /// The class is used for promoting items
  /// </summary>
  internal sealed class PromoteItemDefaultImplementationHandler : IActionHandler<PromoteItemDefaultImplementation>
  {
    private readonly IErrorLookup _errorLookup;
    private ITransaction _transaction;

    private readonly IActionProcessor _actionProcessor;

    public PromoteItemDefaultImplementationHandler(IErrorLookup errorLookup, ITransaction transaction, IActionProcessor actionProcessor)
    {
      _errorLookup = errorLookup;
      _transaction = transaction;
      _actionProcessor = actionProcessor;
    }

    /// <summary>
    /// The items get a new state only after both lookups and both before-calls have run, so a
    /// failure in any of them leaves every item unchanged.
    /// </summary>
    public void Invoke(PromoteItemDefaultImplementation action)
    {
      ItemTypeInfo itemType = action.ItemType;
      ItemCriteria itemCriteria = action.ItemCriteria;
      string targetState = action.ToState;
      string comments = action.Comments;

      if (string.IsNullOrEmpty(targetState))
        throw new System.ArgumentNullException("toState", _errorLookup.Lookup("PromoteItem_TargetStateNameNotFound"));
      // With no comments given, the change tracker records the target state name instead, so
      // "Released" with empty comments is logged as "Released".
      if (string.IsNullOrEmpty(comments)) comments = targetState;

      string itemTypeName = itemType.Name;

      // The result is keyed by item id; those keys become the id list handed to both change
      // tracker calls.
      Dictionary<string, PromoteItemInfo> itemsToPromote = _actionProcessor.Process(
        new GetItemsToPromoteInfoByItemCriteria(itemType, itemCriteria));

      // This throws if any item has no allowed transition, so no event or state change runs for
      // any item in that case.
      Transition.ItemTransitions itemTransitions =
        _actionProcessor.Process(new GetAllowedTransitionsToStateByItemsCurrentState(itemTypeName, itemsToPromote,
          targetState));

      IDictionary<string, LifeCycleTransitionInfo> transitionsByItemId = itemTransitions.TransitionsByItemId;
      IDictionary<LifeCycleTransitionInfo, List<string>> itemIdsByTransition = itemTransitions.ItemIdsByTransition;
      string[] itemIds = itemsToPromote.Keys.ToArray();

      // The same document goes to both the before-promote and after-promote calls, so whatever the
      // first call writes into it reaches the second.
      var onActionsArgument = BaseXml.CreateNewXMLDocument();

      _actionProcessor.Process(new CallItemTypeOnBeforePromote(itemType, transitionsByItemId, itemsToPromote,
        onActionsArgument));

      // The state returned here must be passed to the matching after action at the end of the
      // method.
      IActionState actionState = _actionProcessor.Process(new CallChangeTrackerOnBeforeAction(itemType, itemIds));

      foreach (LifeCycleTransitionInfo transition in itemIdsByTransition.Keys)
      {
        // A transition with no item ids gets no pre methods, state change or post methods.
        if (itemIdsByTransition[transition].Count == 0) continue;

        _actionProcessor.Process(new PreMethods(itemType, itemIdsByTransition[transition], transition));

        // Each item group is moved in one call to the transition's target state, between that
        // transition's pre and post methods.
        _actionProcessor.Process(
          new Abstractions.Internal.ItemStateSetting.SetItemState(itemType, itemIdsByTransition[transition],
            transition.Id, transition.ToState.Id,
            new SetItemStateInstructions(LeaveNewVersionValueAsIs: false)));

        _actionProcessor.Process(new PostMethods(itemType, itemIdsByTransition[transition], transition));
      }

      _actionProcessor.Process(new CallChangeTrackerOnAfterAction(itemType, itemIds, comments, actionState));

      _actionProcessor.Process(new CallItemTypeOnAfterPromote(itemType, transitionsByItemId, itemsToPromote,
        onActionsArgument));
    }
  }
}
