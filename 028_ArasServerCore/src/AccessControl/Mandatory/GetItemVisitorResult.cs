/*
 * Pairs the set of JOIN clauses gathered while walking a query with the SQL condition text those
 * joins support.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal class GetItemVisitorResult
	{
		internal HashSet<string> JoinStatements { get; }
		internal string Sql { get; }

		public GetItemVisitorResult(HashSet<string> joinStatements, string sql)
		{
			JoinStatements = joinStatements;
			Sql = sql;
		}
	}
}
