/*
 * Pairs SQL text with its parameter collection so a builder can hand both back as one value.
 */
using Aras.Server.Core;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
	internal class SqlQuery
	{
		public string Sql { get; }
		public InnovatorDBCommandParameterCollection Parameters { get; }

		public SqlQuery(string sql, InnovatorDBCommandParameterCollection parameters)
		{
			this.Sql = sql;
			this.Parameters = parameters;
		}
	}
}
