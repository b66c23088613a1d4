/*
 * Builds an executor together with the formatter, parser and constants provider that a single run
 * uses.
 */
using Aras.QueryBuilder.Formatters.Converters;

#nullable enable
namespace Aras.QueryBuilder
{
	internal interface IQueryExecutorCreator<T>
	{
		IQueryExecutor Create(out IFormatterResultProvider<T> formatter, out QueryDefinitionParser parser, out IResolvedConstantsProvider resolvedConstantsProvider);
	}
}
