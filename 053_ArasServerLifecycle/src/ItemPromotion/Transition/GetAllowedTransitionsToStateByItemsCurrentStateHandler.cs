/*
 * Works out which lifecycle transition moves each item from its current state to a target state
 * named in the action. Items are grouped by current state so that each state and its map's
 * transitions are read from the lifecycle cache once per group. For each item, the first
 * transition whose target name and source state match and whose promote check passes is chosen.
 * The result holds this choice twice: as one transition per item id and as the item ids per
 * transition. If any item has no usable transition, the whole call throws instead of returning a
 * partial result.
 */
namespace Aras.Server.Lifecycle.ItemPromotion.Transition
{
  using System.Collections.Generic;
  using System.Linq;
  using Mediator;
  using Aras.Server.Core;
  using Aras.Server.Core.Abstractions.Internal;
  using Aras.Server.Lifecycle.Abstractions.Internal;
  using System;

  /// <summary>
  /// Class <c>GetAllowedTransitionsToStateByItemsCurrentStateHandler</c> provides
  /// find all possible transitions to <paramref name="toState"/> for Items in the <paramref name="itemsToPromote"/> list.
  /// </summary>
  internal sealed class GetAllowedTransitionsToStateByItemsCurrentStateHandler : IActionHandler<GetAllowedTransitionsToStateByItemsCurrentState, ItemTransitions>
  {
    private readonly ICacheLifecycle _cacheLifecycle;
    private readonly ICacheTeam _cacheTeam;
    private readonly IPermissions _permissions;
    private readonly IErrorLookup _errorLookup;

    public GetAllowedTransitionsToStateByItemsCurrentStateHandler(
      ICacheLifecycle cacheLifecycle,
      ICacheTeam cacheTeam,
      IPermissions permissions,
      IErrorLookup errorLookup)
    {
      _cacheLifecycle = cacheLifecycle;
      _cacheTeam = cacheTeam;
      _permissions = permissions;
      _errorLookup = errorLookup;
    }

    public ItemTransitions Invoke(GetAllowedTransitionsToStateByItemsCurrentState action)
    {
      var itemsToPromote = action.ItemsToPromote;
      var toState = action.ToState;
      var itemTypeName = action.ItemTypeName;

      // For example, items A and B in state S1 and item C in state S2 give {S1: [A, B], S2: [C]}.
      var itemIdsByCurrentState = new Dictionary<string, List<string>>();
      foreach (var pair in itemsToPromote)
      {
        var item = pair.Value;
        var currentStateId = item.CurrentStateId;
        itemIdsByCurrentState.AddValueToList(currentStateId, pair.Key);
      }

      var itemTransitions = new Dictionary<string, LifeCycleTransitionInfo>();
      var transitionItemIds = new Dictionary<LifeCycleTransitionInfo, List<string>>();
      foreach (var pair in itemIdsByCurrentState)
      {
        var currentStateId = pair.Key;
        // We should use "the Life Cycle State's Life Cycle Map (source_id) to find all of the possible transitions,
        // and then use those results to find out which ones are valid for the targeted item (i.e. current state name,
        // effective dates, requires review (current and comparison) etc."
        var currentState = _cacheLifecycle.GetLCSInfo(currentStateId);
        // All transitions of the state's lifecycle map are loaded, including those that start from
        // other states; the filter below narrows them down.
        var allTransitions = _cacheLifecycle.GetLcTransitions(currentState.SourceId).ToList();
        for (var i = 0; i < pair.Value.Count; i++)
        {
          var currentItemId = pair.Value[i];
          var item = itemsToPromote[currentItemId];
          var isAllowed = false;
          //filter out transitions with appropriate toStates
          var appropriateTransitions = allTransitions
            .Where(transitionInfo => string.Equals(transitionInfo.ToState?.Name, toState, StringComparison.OrdinalIgnoreCase) && string.Equals(transitionInfo.FromState.Id, currentStateId, StringComparison.OrdinalIgnoreCase))
            .ToList();

          // Only the first transition that passes the promote check for this item, given the team
          // cache and the current permissions, is used; any later matches are ignored.
          for (var j = 0; j < appropriateTransitions.Count; j++)
          {
            var transition = appropriateTransitions[j];
            if (transition.AllowPromote(item, _cacheTeam,_permissions.CurrentSecurityPermissions))
            {
              isAllowed = true;
              // Items that share a transition object are collected under one key. If A and B in S1
              // both pass T1, the maps become {A: T1, B: T1} and {T1: [A, B]}.
              if (!transitionItemIds.ContainsKey(transition))
              {                
                transitionItemIds.Add(transition, new List<string>());      
              }
              itemTransitions[currentItemId] = transition;
              transitionItemIds[transition].Add(currentItemId);
              break;
            }
          }

          // The error names the item type, the current state's keyed name and the target name; the
          // first item that fails ends the whole call.
          if (!isAllowed)
          {
            var resultElement = BaseXml.CreateNewXMLDocument();
            Soap.SetErrorMessage(resultElement, FaultCodes.Aras_GeneralServerFault,
              _errorLookup.Lookup("PromoteItem_InternalErrorTransitionNotFound", itemTypeName, currentState.KeyedName,
                toState), "LifeCycle: PromoteItem: Transition to promote " + itemTypeName + " from " +
                          currentState.KeyedName + " to " + toState + " not found");
            throw new InnovatorServerException(resultElement);
          }
        }
      }

      // Every promoted item appears in both maps, and the lists in the second map are never empty.
      return new ItemTransitions(itemTransitions, transitionItemIds);
    }
  }
}
