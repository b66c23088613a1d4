/*
 * Runs after an item is versioned and clears INDEXED_ON, the same column the set-indexed handler
 * writes. It clears it for the rows that the database function GenerateTableOfIDs returns for the
 * new version's id. The request item is wrapped in an IOM Item only to read its type, which then
 * resolves the table.
 */
using System.Globalization;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.EnterpriseSearch
{
    internal class EnterpriseSearchVersionIndexed : IInternalMethod
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly IDatabase _database;
        private readonly IErrorLookup _errorLookup;
        private readonly IServerConnection _serverConnection;

        public EnterpriseSearchVersionIndexed(
            ICacheItemType cacheItemType,
            IDatabase database,
            IErrorLookup errorLookup,
            IServerConnection serverConnection)
        {
            _cacheItemType = cacheItemType;
            _database = database;
            _errorLookup = errorLookup;
            _serverConnection = serverConnection;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var innovator = new Innovator(_serverConnection);
            var innovatorDatabase = _database.InnDatabase;
            // eventData must be an AfterVersionEventArgs; any other object makes this cast throw.
            var afterVersionEventData = (AfterVersionEventArgs)eventData;
           
            var inDomItem = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            var item = innovator.newItem();
            item.node = inDomItem;
            var itemType = _cacheItemType.GetItemType(CriteriaType.Name, item.getType());
            var tableName = innovatorDatabase.GetTableName(itemType);
            var itemId = afterVersionEventData.NewItemId;
            var updateQuery = string.Format(CultureInfo.InvariantCulture,
                @"UPDATE innovator.{0} SET [INDEXED_ON] = NULL WHERE [ID] in
				(SELECT[ID] FROM [innovator].[GenerateTableOfIDs](@id))", tableName);
            // The id is passed as a string parameter, while the table name is formatted into the
            // SQL text.
            var parameters =
                new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.String, itemId } };

            innovatorDatabase.ExecuteSQL(updateQuery, parameters);
        }

    }
}
