#pragma warning disable CS1591
#region Usings

using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.FileWhereUsed.DataAccess;

#endregion

namespace Aras.Server.WhereUsed.Implementation.FileWhereUsed.DataAccess
{
    internal sealed class GetItemsWhereFileUsedHandler : IActionHandler<GetItemsWhereFileUsed, (string containerType, List<string> containerIds)?>
    {
        private readonly IDatabase _database;

        public GetItemsWhereFileUsedHandler(IDatabase database)
        {
            _database = database;
        }

        public (string containerType, List<string> containerIds)? Invoke(GetItemsWhereFileUsed action)
        {
            var fileId = action.FileId;

            InnovatorDBCommandParameterCollection dbParameterCollection = new InnovatorDBCommandParameterCollection();
            // DISTINCT keeps each container id once even when the locator holds several rows for
            // it; a file without locator rows gives one row with a null container id.
            var query = $"SELECT DISTINCT fcl.container_id, f.keyed_name FROM {_database.InnDatabase.GetTableName("File")} AS f LEFT JOIN {_database.InnDatabase.GetTableName("FileContainerLocator")} AS fcl ON fcl.file_id = f.id WHERE f.id = @file_id";
            dbParameterCollection.Add("@file_id", InnovatorDataType.Id, fileId);

            var items = _database.InnDatabase.ExecuteSelectCommand(query, dbParameterCollection);
            // No row means there is no such file, so callers get null; an unused file gets an empty list.
            if (items.Eof)
            {
                return null;
            }

            // Column 1 is the file's keyed_name; every row joins the same file, so the first row's
            // value stands for all.
            var containerType = items.GetValue<string>(1);
            var containerIds = new List<string>();
            while (!items.Eof)
            {
                var containerId = items.GetValue<string>(0);
                if (containerId != null)
                {
                    containerIds.Add(containerId);
                }
                items.MoveNext();
            }
            return (containerType, containerIds);
        }
    }
}
