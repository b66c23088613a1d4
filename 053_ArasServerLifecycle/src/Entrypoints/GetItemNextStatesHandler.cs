/*
 * Answers a request for the lifecycle transitions an item may take next from its current state. It
 * reads the request item, asks the action processor for the item's promotion info, and looks up
 * the current state in the lifecycle cache. It keeps only the transitions that leave that state
 * and pass AllowPromote, then has IGetItem write those transition items into the output document.
 * Each early exit leaves the output holding only the borders set up before the lookup.
 */
using System.Linq;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.Common;
using Aras.Server.Lifecycle.Abstractions.Internal.Entrypoints;
using Aras.Mediator;

namespace Aras.Server.Lifecycle.Entrypoints
{
    internal sealed class GetItemNextStatesHandler : IActionHandler<GetItemNextStates>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly ICacheItemType _cacheItemType;
        private readonly ICacheLifecycle _cacheLifecycle;
        private readonly ICacheTeam _cacheTeam;
        private readonly IPermissions _permissions;
        private readonly IGetItem _getItem;

        private readonly IActionProcessor _actionProcessor;

        public GetItemNextStatesHandler(
            IErrorLookup errorLookup,
            ICacheItemType cacheItemType,
            ICacheLifecycle cacheLifecycle,
            ICacheTeam cacheTeam,
            IPermissions permissions,
            IGetItem getItem,
            IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _cacheItemType = cacheItemType;
            _cacheLifecycle = cacheLifecycle;
            _cacheTeam = cacheTeam;
            _permissions = permissions;
            _getItem = getItem;

            _actionProcessor = actionProcessor;
        }

        public void Invoke(GetItemNextStates action)
        {
            var inDom = action.InDom;
            var outDom = action.OutDom;

            // Both helpers use the error lookup to reject a missing request item or an empty id
            // before any lifecycle work starts.
            var item = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            var itemType = _cacheItemType.GetItemType(item);
            var itemId = XmlItem.GetNotEmptyId(item, _errorLookup);

            // Lets nulled result Item setup current border
            Soap.MakeBordersImplementation(outDom);

            PromoteItemInfo promoteItemInfo;
            // A missing current state or a locked item is not reported as an error: both
            // exceptions are caught, and the response stays empty.
            try
            {
                promoteItemInfo = _actionProcessor.Process(new GetItemsToPromoteInfoById(itemType, itemId));
            }
            catch (CurrentStateIsNullException)
            {
                return;
            }
            catch (ItemIsLockedException)
            {
                return;
            }

            if (promoteItemInfo == null)
            {
                return;
            }

            var currentStateInfo = _cacheLifecycle.GetLCSInfo(promoteItemInfo.CurrentStateId);

            // Transitions come from the lifecycle that owns the current state (SourceId). They are
            // kept only when FromState == that state object and AllowPromote accepts the promote
            // info, the team cache and the current security permissions.
            var nextLifeCycleTransitionsIdList =
                _cacheLifecycle
                    .GetLcTransitions(currentStateInfo.SourceId)
                    .ToList()
                    .Where(transition =>
                        transition.FromState == currentStateInfo &&
                        transition.AllowPromote(
                            promoteItemInfo,
                            _cacheTeam,
                            _permissions.CurrentSecurityPermissions))
                    .Select(transition => transition.Id)
                    .ToList();

            // With no allowed transition, FillItem is never called, so the output holds no
            // transition items.
            if (nextLifeCycleTransitionsIdList.Count == 0)
            {
                return;
            }

            var ltType = _cacheItemType.GetItemType(CriteriaType.Name, "Life Cycle Transition");
            // The select string asks for each transition's id and get_comment, plus the target
            // state's id, name, label, keyed_name and image.
            _getItem.FillItem(
                ltType,
                nextLifeCycleTransitionsIdList,
                "id,get_comment,to_state(id,name,label,keyed_name,image)",
                null,
                null,
                null,
                null,
                outDom);
        }
    }
}
