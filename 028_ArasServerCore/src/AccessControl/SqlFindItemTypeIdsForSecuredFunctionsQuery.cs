using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl
{
	/// <summary>SQL-based implementation of <see cref="IQuery"/> for finding item type ids for secured functions.</summary>
	internal sealed class SqlFindItemTypeIdsForSecuredFunctionsQuery : IQuery<FindItemTypeIdsForSecuredFunctionsContext, IReadOnlyCollection<string>>
	{
		private readonly IDatabase _database;

		/// <summary>Creates instance of <see cref="IQuery"/> for finding item type ids for secured functions.</summary>
		/// <param name="database">Database to query from.</param>
		public SqlFindItemTypeIdsForSecuredFunctionsQuery(IDatabase database)
		{
			_database = database;
		}

		/// <summary>Queries data.</summary>
		/// <param name="context">The input.</param>
		/// <returns>The result.</returns>
		public IReadOnlyCollection<string> Ask(FindItemTypeIdsForSecuredFunctionsContext context)
		{
			var result = new List<string>();

			// Non-federated item types are always kept. A federated one is kept only when a table
			// named by its INSTANCE_DATA exists. COLLATE CATALOG_DEFAULT makes the catalog's table
			// names comparable with that column even when their collations differ.
			var query = _database.InnDatabase.ExecuteSelectCommand(@"SELECT it.[ID]
FROM [innovator].[ITEMTYPE] it
WHERE
	NOT (it.IMPLEMENTATION_TYPE = 'federated')
	OR EXISTS (
		SELECT [TABLE_NAME]
		FROM [INFORMATION_SCHEMA].[TABLES] t
		WHERE t.[TABLE_NAME] COLLATE CATALOG_DEFAULT = it.[INSTANCE_DATA])", new InnovatorDBCommandParameterCollection());

			result.AddRange(query.Enumerate().Select(p => (string)(object)p["ID"]));

			// A new list on each call, empty when no row matches.
			return result;
		}
	}
}
