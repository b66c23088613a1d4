/*
 * Immutable pair of generated SQL text and its identifier list, returned by IAccessSqlGenerator.
 * The constructor takes identifiers before sql.
 */
using System.Collections.Generic;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl
{
	internal sealed class AccessControlStatement
	{
        public string Sql { get; }
        public IReadOnlyList<string> Identifiers { get; }

		public AccessControlStatement(IReadOnlyList<string> identifiers, string sql)
		{
			Identifiers = identifiers;
			Sql = sql;
		}
    }
}
