/*
 * Builds the parameter pair recorded in item history for a lifecycle change, turning ids into
 * names from the lifecycle cache. For a reset, it compares state ids and yields
 * old_state/new_state. Otherwise it compares lifecycle map ids and yields
 * old_lifecycle/new_lifecycle. When the compared ids are ordinally equal, no dictionary is built
 * and the result is null.
 */
using System;
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal.History;

namespace Aras.Server.Lifecycle.History
{
    internal sealed class GetActionParams4HistoryHandler :
        IActionHandler<Abstractions.Internal.History.GetActionParams4History, Dictionary<string, string>>
    {
        private readonly ICacheLifecycle _cacheLifecycle;

        public GetActionParams4HistoryHandler(ICacheLifecycle cacheLifecycle)
        {
            _cacheLifecycle = cacheLifecycle;
        }

        public Dictionary<string, string> Invoke(GetActionParams4History action)
        {
            var doResetLifeCycle = action.DoResetLifeCycle;
            var oldStateId = action.OldStateId;
            var newStateId = action.NewStateId;
            var oldLcMapId = action.OldLcMapId;
            var newLcMapId = action.NewLcMapId;

            Dictionary<string, string> actionParams = null;
            // A reset with unchanged state ids returns null even if the map ids differ, because
            // the map comparison sits in this branch's else.
            if (doResetLifeCycle)
            {
                if (!string.Equals(oldStateId, newStateId, StringComparison.Ordinal))
                {
                    // Empty or null ids skip the cache lookup and are stored as they are. For
                    // example, old '' and the id of a state named Released give old_state '' and
                    // new_state 'Released'.
                    if (!string.IsNullOrEmpty(oldStateId))
                    {
                        oldStateId = _cacheLifecycle.GetLCSInfo(oldStateId).Name;
                    }

                    if (!string.IsNullOrEmpty(newStateId))
                    {
                        newStateId = _cacheLifecycle.GetLCSInfo(newStateId).Name;
                    }

                    actionParams = new Dictionary<string, string>(2)
                    {
                        { "old_state", oldStateId },
                        { "new_state", newStateId }
                    };
                }
            }
            else if (!string.Equals(oldLcMapId, newLcMapId, StringComparison.Ordinal))
            {
                // Map ids follow the same rule: only non-empty ids are resolved to lifecycle map
                // names.
                if (!string.IsNullOrEmpty(oldLcMapId))
                {
                    oldLcMapId = _cacheLifecycle.GetLcMap(oldLcMapId).Name;
                }

                if (!string.IsNullOrEmpty(newLcMapId))
                {
                    newLcMapId = _cacheLifecycle.GetLcMap(newLcMapId).Name;
                }

                actionParams = new Dictionary<string, string>(2)
                {
                    { "old_lifecycle", oldLcMapId },
                    { "new_lifecycle", newLcMapId }
                };
            }

            return actionParams;
        }
    }
}
