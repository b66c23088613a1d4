/*
 * Contract for getting a parsed query definition by its item id.
 */
#nullable enable
namespace Aras.QueryBuilder.Cache.QueryDefinition
{
	internal interface IQueryDefinitionCacheHelper
	{
		Aras.QueryBuilder.QueryDefinition GetQueryDefinition(string id);
	}
}
