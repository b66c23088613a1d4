/*
 * Turns an AML implementation query string into a query definition: the text is loaded into a new
 * item, and that item goes to a parser built over the supplied properties provider.
 */
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal class ImplementationQueryParser : IImplementationQueryParser
	{
		private readonly Innovator _innovator;
		private readonly QueryDefinitionParser _queryDefinitionParser;

		public ImplementationQueryParser(Innovator innovator, IPropertiesProvider propertiesProvider)
		{
			_innovator = innovator;
			_queryDefinitionParser = new QueryDefinitionParser(propertiesProvider);
		}

		public QueryDefinition Parse(string implementationQuery)
		{
			// A null or empty query yields null with no parse attempt, so callers must handle a
			// missing definition.
			if (string.IsNullOrEmpty(implementationQuery))
			{
				return null;
			}

			var item = _innovator.newItem();
			item.loadAML(implementationQuery);
			return _queryDefinitionParser.Parse(item);
		}
	}
}
