using System.Collections.Generic;

namespace Aras.Server.Core.GetItem.QueryDataInfo
{
	/// <summary>Starts the query state of a select over an item type.</summary>
	public interface IQueryDataInfoFactory
	{
		Core.QueryDataInfo Create(ItemTypeInfo itemType, IList<SelectedColumnInfo> selectedColumns);
	}

	/// <summary>Each select starts with no parameters.</summary>
	public class QueryDataInfoFactory : IQueryDataInfoFactory
	{
		public Core.QueryDataInfo Create(ItemTypeInfo itemType, IList<SelectedColumnInfo> selectedColumns)
		{
			return new Core.QueryDataInfo(itemType, selectedColumns);
		}
	}
}
