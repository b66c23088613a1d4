/*
 * Runs a parsed query definition; it returns nothing directly.
 */
#nullable enable
namespace Aras.QueryBuilder
{
	internal interface IQueryExecutor
	{
		void Execute(QueryDefinition queryItem);
	}
}
