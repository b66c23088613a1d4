/*
 * Gathers the data for a file's where-used answer. It asks for the file's keyed name and the ids
 * of the containers holding it. When nothing comes back, it throws an item-not-found error for the
 * File id. Otherwise it asks for display details of those containers. The result tuple carries the
 * requested file id, its keyed name and the container details, ready for the response writer.
 */
using System.Collections.Generic;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.FileWhereUsed;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.FileWhereUsed.DataAccess;

namespace Aras.Server.WhereUsed.Implementation.FileWhereUsed
{
    internal sealed class GetWhereUsedHandler : IActionHandler<GetWhereUsed,
            (string fileId, string fileKeyedName, IEnumerable<(string, string, string, string, string)> containerItems)>
    {
        private readonly IDatabase _database;
        private readonly Core.Abstractions.Internal.IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;

        public GetWhereUsedHandler(
            IDatabase database,
            Core.Abstractions.Internal.IErrorLookup errorLookup,
            IActionProcessor actionProcessor)
        {

            _database = database;
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
        }

        public (string fileId, string fileKeyedName, IEnumerable<(string, string, string, string, string)> containerItems) Invoke(GetWhereUsed action)
        {
            string fileId = action.FileId;

            var fileAndContainersIds = _actionProcessor.Process(
                new Abstractions.Internal.Implementation.FileWhereUsed.DataAccess.GetItemsWhereFileUsed(fileId));
            // HasValue false is the only not-found case checked here. After this check the
            // null-conditional accesses find a value: Item1 is the keyed name and Item2 the
            // container ids.
            if (!fileAndContainersIds.HasValue)
            {
                throw ItemNotFoundException.Create(_errorLookup,
                    new FailedItemDetails("File", CriteriaType.Id, fileId));
            }
            var fileKeyedName = fileAndContainersIds?.Item1;
            var filesContainersIdsList = fileAndContainersIds?.Item2;

            IEnumerable<(string, string, string, string, string)> containerItems = _actionProcessor.Process(
                new GetContainerItemInfo(filesContainersIdsList));

            return (fileId, fileKeyedName, containerItems);
        }
    }
}
