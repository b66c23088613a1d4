/*
 * Loads a workflow process by its id through the "Workflow Process" item type. It reads a fixed
 * set of columns and parses them into a WorkflowProcess. A null or empty id returns null without
 * resolving the type or querying.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process;
using Aras.Workflow;

using System.Collections.Generic;

namespace Aras.Server.Workflow.Process
{
    internal sealed class GetProcessByProcessIdHandler : IActionHandler<GetProcessByProcessId, WorkflowProcess>
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly IGetItem _getItem;
        private readonly IErrorLookup _errorLookup;

        public GetProcessByProcessIdHandler(
            ICacheItemType cacheItemType,
            IGetItem getItem,
            IErrorLookup errorLookup)
        {
            _cacheItemType = cacheItemType;
            _getItem = getItem;
            _errorLookup = errorLookup;
        }

        public WorkflowProcess Invoke(GetProcessByProcessId action)
        {
            if (string.IsNullOrEmpty(action.ProcessId))
            {
                return null;
            }
            // The item type is resolved by name from the cache on each call.
            ItemTypeInfo processType = _cacheItemType.GetItemType(CriteriaType.Name, "Workflow Process");
            // The column list covers the fields that ParseProcessFromDataSet reads, and the
            // criteria matches a single "id" value.
            return WorkflowProcessHelper.ParseProcessFromDataSet(
                _getItem.GetItemInfoFromDatabase(
                    processType,
                    new List<string> { "id", "name", "sub_of", "state", "locked_by_id", "process_owner", "created_by_id" },
                    new ItemCriteria(_errorLookup, "id", action.ProcessId)));
        }
    }
}
