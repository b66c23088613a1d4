/*
 * Converts result items, or id, ref id and path triples, to int flat ids and back.
 */
#nullable enable
namespace Aras.QueryBuilder
{
	internal interface IFlatXmlIdCreator
	{
		int GetFlatId(QueryResultItem queryResultItem);
		int GetFlatId(string itemId, string queryItemRefId, ExecutionPathVariable executionPath);
		string GetId(int flatId);
	}
}
