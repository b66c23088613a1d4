/*
 * Declares a lookup for the properties a query item can use, plus two immutable models that carry
 * the data. A query item is identified by its item type id and a reference id.
 */
using System.Collections.Generic;

namespace Aras.QueryBuilder.DataModel
{
    internal interface IPropertiesProvider
    {
        /// <summary>
        /// The query item model supplies both its item type id and its reference id for the lookup.
        /// </summary>
        IReadOnlyCollection<QueryItemPropertyModel> GetAvailableProperties(QueryItemModel queryItemModel);
    }

    internal class QueryItemModel
    {
        public string ItemTypeId { get; }
        public string RefId { get; }

        public QueryItemModel(string itemTypeId, string refId)
        {
            ItemTypeId = itemTypeId;
            RefId = refId;
        }
    }

    internal class QueryItemPropertyModel
    {
        public string Id { get; }
        public string Name { get; }
        public string Label { get; }
        public string DataType { get; }
        public bool IsFederated { get; }
        /// <summary>
        /// RefId identifies this property entry.
        /// </summary>
        public string RefId { get; }
        /// <summary>
        /// QueryItemRefId links the property back to the RefId of the query item it belongs to.
        /// </summary>
        public string QueryItemRefId { get; }

        public QueryItemPropertyModel(string id, string name, string label, string dataType, bool isFederated, string refId, string queryItemRefId)
        {
            Id = id;
            Name = name;
            Label = label;
            DataType = dataType;
            IsFederated = isFederated;
            RefId = refId;
            QueryItemRefId = queryItemRefId;
        }
    }
}
