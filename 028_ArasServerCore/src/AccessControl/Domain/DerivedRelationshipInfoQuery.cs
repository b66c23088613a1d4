/*
 * Reads one derived relationship row by id and returns its id, implementation query and departure
 * and destination item type ids, or null when no row has that id.
 */
namespace Aras.Server.Core.AccessControl.Domain
{
    /// <summary>The derived relationship whose info is read, by its id.</summary>
    internal sealed class DerivedRelationshipContext
    {
        public DerivedRelationshipContext(string derivedRelationshipId)
        {
            DerivedRelationshipId = derivedRelationshipId;
        }

        public string DerivedRelationshipId { get; }
    }

    /// <summary>Reads a dr_Relationship as stored; null when there is none of that id.</summary>
    internal sealed class DerivedRelationshipInfoQuery : IQuery<DerivedRelationshipContext, DerivedRelationshipInfo>
    {
        private const string Query = @"SELECT ID, IMPLEMENTATION_QUERY, DEPARTURE_ITEMTYPE_ID, DESTINATION_ITEMTYPE_ID
FROM innovator.DR_RELATIONSHIP
WHERE ID = @id";

        private readonly IDatabase _database;

        public DerivedRelationshipInfoQuery(IDatabase database)
        {
            _database = database;
        }

        public DerivedRelationshipInfo Ask(DerivedRelationshipContext context)
        {
            // The id is bound as a parameter of type Id rather than spliced into the SQL text.
            var parameters = new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.Id, context.DerivedRelationshipId } };
            var dataSet = _database.InnDatabase.ExecuteSelectCommand(Query, parameters);
            if (dataSet.RowsNumber == 0)
            {
                return null;
            }

            // ID is cast directly, so a non-string value throws; the other three columns use "as",
            // so a database null or any non-string value becomes null.
            return new DerivedRelationshipInfo(
                (string)dataSet["ID"],
                dataSet["IMPLEMENTATION_QUERY"] as string,
                dataSet["DEPARTURE_ITEMTYPE_ID"] as string,
                dataSet["DESTINATION_ITEMTYPE_ID"] as string);
        }
    }
}
