using System.Collections.Generic;
using System.Globalization;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	/// <summary>
	/// A condition that a column holds one of the given ids, as SQL text with one parameter per id.
	/// </summary>
	public class ItemCriteria
	{
		private static int _counter;

		public ItemCriteria(IErrorLookup errorLookup, string columnName, string id)
			: this(errorLookup, columnName, new[] { id })
		{
		}

		public ItemCriteria(IErrorLookup errorLookup, string columnName, IList<string> ids)
		{
			string prefix = "@crit" + System.Threading.Interlocked.Increment(ref _counter).ToString(CultureInfo.InvariantCulture) + "_";
			var names = new List<string>();
			for (int i = 0; i < ids.Count; i++)
			{
				if (string.IsNullOrEmpty(ids[i]))
					throw new InnovatorServerException(errorLookup.Lookup("ItemCriteria_EmptyId", columnName));
				string name = prefix + i.ToString(CultureInfo.InvariantCulture);
				names.Add(name);
				Parameters.Add(name, InnovatorDataType.String, ids[i]);
			}
			// No ids match no row.
			SqlClause = names.Count == 0 ? "1=0" : columnName + " IN (" + string.Join(",", names) + ")";
		}

		public string SqlClause { get; }

		/// <summary>The values the clause's placeholders stand for.</summary>
		public InnovatorDBCommandParameterCollection Parameters { get; } = new InnovatorDBCommandParameterCollection();
	}
}
