/*
 * Resolves the item attribute linked to a derived relationship in two steps. A parameterised SQL
 * lookup reads the attribute's ID from the policy access attribute definition table, and
 * FindItemAttributeByIdQuery then loads the full ItemAttributeInfo.
 */
using System;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory.Queries;

namespace Aras.DerivedRelationships;

internal class FindItemAttributeByDerivedRelationshipIdQuery : IQuery<string, ItemAttributeInfo>
{
	private const string Query = """
								SELECT [SOURCE_ID]
																FROM innovator.[AC_POLICYACCESSATTRDEFINITION]
																WHERE [DR_RELATIONSHIP_ID] = @ID
								""";

	private readonly IDatabase _database;
	private readonly IQuery<string, ItemAttributeInfo> _findItemAttributeByIdQuery;

	internal FindItemAttributeByDerivedRelationshipIdQuery(IDatabase database)
	{
		_database = database;
		_findItemAttributeByIdQuery = new FindItemAttributeByIdQuery(database);
	}

	/// <summary>
	/// A null or empty ID throws ArgumentException. An ID with no matching row returns null without
	/// calling the inner query.
	/// </summary>
	public ItemAttributeInfo? Ask(string derivedRelationshipId)
	{
		if (string.IsNullOrEmpty(derivedRelationshipId))
		{
			throw new ArgumentException(derivedRelationshipId);
		}

		var parameters = new InnovatorDBCommandParameterCollection();
		// The ID is bound as the @ID parameter rather than concatenated into the SQL text.
		parameters.Add(new InnovatorDBCommandParameter("@ID", InnovatorDataType.String, derivedRelationshipId));

		Server.Core.Abstractions.Internal.IInnovatorDataSet articleDataSet = _database.InnDatabase.ExecuteSelectCommand(Query, parameters);
		if (articleDataSet.RowsNumber == 0)
		{
			return null;
		}

		string itemAttributeId = articleDataSet.GetValue<string>("SOURCE_ID");

		return _findItemAttributeByIdQuery.Ask(itemAttributeId);
	}
}
