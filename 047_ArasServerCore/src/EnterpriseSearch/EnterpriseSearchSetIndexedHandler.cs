/*
 * Marks a list of items of one item type as indexed or not indexed by writing their INDEXED_ON
 * column directly in SQL. Main checks the request's type, idlist and is_indexed values, and
 * GetReindexQuery then builds a single UPDATE statement. The same ItemCriteria object supplies
 * both the WHERE text and the command parameter. Main must set the database field before it calls
 * GetReindexQuery, which reads that field to resolve the table name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.IOME;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.EnterpriseSearch
{
    internal class EnterpriseSearchSetIndexedHandler : IInternalMethod
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly IDatabase _database;
        private readonly IErrorLookup _errorLookup;

        private InnovatorDatabase _innovatorDatabase;

        public EnterpriseSearchSetIndexedHandler(
            ICacheItemType cacheItemType,
            IDatabase database,
            IErrorLookup errorLookup)
        {
            _cacheItemType = cacheItemType;
            _database = database;
            _errorLookup = errorLookup;

        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            _innovatorDatabase = _database.InnDatabase;
            var inDomItem = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            var itemTypeName = inDomItem.GetAttribute("type");
            if (string.IsNullOrEmpty(itemTypeName))
                throw new InnovatorServerException ("Attribute 'type' is not set!");
            var itemType = _cacheItemType.GetItemType(CriteriaType.Name, itemTypeName);
            var idList = inDomItem.GetAttribute("idlist");
            if (string.IsNullOrEmpty(idList))
                throw new InnovatorServerException("Attribute 'idlist' is not set!");
            // Ids are split on commas and trimmed, so "A, B" gives ["A","B"]; empty entries, as in
            // "A,,B", stay in the list as empty strings.
            var itemCriteria = new ItemCriteria(_errorLookup, 
                EsConstants.PropertyId, 
                (IList<string>) idList.Split(',').Select(id => id.Trim()).ToList()
            );

            var isIndexedNode = inDomItem.SelectSingleNode("is_indexed");
            if (isIndexedNode == null || string.IsNullOrEmpty(isIndexedNode.InnerText))
                throw new InnovatorServerException("Property 'is_indexed' is not set!");
            var isIndxedStr = isIndexedNode.InnerText;

            // Only the exact strings "0" and "1" pass, so " 1" or "true" throw.
            if (!string.Equals(isIndxedStr, "0", StringComparison.Ordinal)
                && !string.Equals(isIndxedStr, "1", StringComparison.Ordinal))
                throw new InnovatorServerException("Property 'is_indexed' has invalid value!");

            var isIndexed = string.Equals(isIndxedStr, "1", StringComparison.Ordinal);

            var queryString = GetReindexQuery(itemType, itemCriteria, isIndexed);
                
            var parameters = new InnovatorDBCommandParameterCollection();
            // The criteria object holds the values behind its SqlClause, so the query text and the
            // parameters must come from the same instance.
            parameters.Add(itemCriteria);
            _innovatorDatabase.ExecuteSQL(queryString, parameters);
        }

        private string GetReindexQuery(ItemTypeInfo itemType,ItemCriteria itemCriteria, bool isIndexed)
        {

            var tableName = _innovatorDatabase.GetTableName(itemType);
            // With is_indexed 1 the column gets the current UTC time as a quoted
            // yyyy-MM-ddTHH:mm:ss.fff literal, and with 0 it gets NULL. TABLOCK asks for a
            // table-level lock during the update.
            var query = string.Format(CultureInfo.InvariantCulture,
                @"UPDATE innovator.{0} WITH (TABLOCK) SET [INDEXED_ON] = {1} WHERE {2}", tableName,
                isIndexed ? string.Format(CultureInfo.InvariantCulture, "'{0}'", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture)): "NULL",
                itemCriteria.SqlClause);
            return query;
        }
    }
}
