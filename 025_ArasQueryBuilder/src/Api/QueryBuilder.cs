/*
 * Runs a stored query definition from start to finish, and separately loads a qry_QueryDefinition
 * item through an Innovator built from the injected server connection. ExecuteQueryDefinition gets
 * a new executor, formatter, parser and constants provider from the creator on every call, then
 * parses, resolves constants, executes, and returns what the formatter collected.
 */
using System.Collections.Generic;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.QueryBuilder;

#nullable enable
namespace Aras.QueryBuilder.Api
{
	internal sealed class QueryBuilder : IQueryBuilder
	{
		private readonly Innovator _innovator;
		private readonly IQueryExecutorCreator<QueryBuilderNode> _queryExecutorCreator;

		public QueryBuilder(IServerConnection serverConnection, IQueryExecutorCreator<QueryBuilderNode> queryExecutorCreator)
        {
            _innovator = IomFactory.CreateInnovator(serverConnection);
			_queryExecutorCreator = queryExecutorCreator;
		}

		public IEnumerable<QueryBuilderNode> ExecuteQueryDefinition(Item queryDefinition)
		{
			IQueryExecutor queryExecutor = _queryExecutorCreator.Create(out IFormatterResultProvider<QueryBuilderNode> formatter, out QueryDefinitionParser parser, out Formatters.Converters.IResolvedConstantsProvider resolvedConstantsProvider);

			QueryDefinition parsedQueryDefinition = parser.Parse(queryDefinition);
			// Constants are parsed from the root query item before Execute runs, using the
			// provider that was handed out with this executor.
			resolvedConstantsProvider.Parse(parsedQueryDefinition.QueryItem);
			queryExecutor.Execute(parsedQueryDefinition);

			return formatter.GetResult();
		}

		public Item GetQueryDefinition(string id)
		{
			Item queryDefinitionItem = _innovator.newItem("qry_QueryDefinition", "get");
			queryDefinitionItem.setID(id);
			queryDefinitionItem.setAttribute("levels", "2");
			queryDefinitionItem = queryDefinitionItem.apply();
			// apply reports server errors as an error item instead of throwing, so the error is
			// checked here and turned into an exception.
			if (queryDefinitionItem.isError())
			{
				throw new InnovatorServerException(queryDefinitionItem.getErrorString());
			}

			return queryDefinitionItem;
		}
	}
}
