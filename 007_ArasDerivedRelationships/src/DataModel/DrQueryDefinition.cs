using Aras.QueryBuilder;

namespace Aras.DerivedRelationships.DataModel
{
    /// <summary>
    /// A family's query definition together with the id of the qry_QueryDefinition item it was read from.
    /// </summary>
    internal class DrQueryDefinition : QueryDefinition
    {
        internal DrQueryDefinition(string id, QueryDefinition queryDefinition)
        {
            Id = id;
            QueryItem = queryDefinition?.QueryItem;
            ExecutionPath = queryDefinition?.ExecutionPath;
        }

        internal string Id { get; }
    }
}
