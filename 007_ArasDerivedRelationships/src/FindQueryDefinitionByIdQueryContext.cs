/*
 * Carries the ID of the query definition that FindQueryDefinitionByIdQuery should fetch.
 */
namespace Aras.DerivedRelationships;

internal sealed class FindQueryDefinitionByIdQueryContext
{
	public string QueryDefinitionId { get; }

	public FindQueryDefinitionByIdQueryContext(string queryDefinitionId)
	{
		QueryDefinitionId = queryDefinitionId;
	}
}
