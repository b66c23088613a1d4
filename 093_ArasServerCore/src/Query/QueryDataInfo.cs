using System.Collections.Generic;
using Aras.Server.Core.GetItem.QueryDataInfo;

namespace Aras.Server.Core
{
	/// <summary>
	/// The state of one SQL select over an item type: the columns it reads and the parameters its
	/// clauses add.
	/// </summary>
	public class QueryDataInfo
	{
		public QueryDataInfo(ItemTypeInfo itemType, IList<SelectedColumnInfo> selectedColumns)
		{
			ItemType = itemType;
			SelectedColumns = selectedColumns;
		}

		public ItemTypeInfo ItemType { get; }

		public IList<SelectedColumnInfo> SelectedColumns { get; }

		public InnovatorDBCommandParameterCollection DbCommandParameters { get; } = new InnovatorDBCommandParameterCollection();
	}
}
