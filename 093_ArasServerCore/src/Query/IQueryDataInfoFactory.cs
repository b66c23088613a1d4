using System.Collections.Generic;

namespace Aras.Server.Core.GetItem.QueryDataInfo
{
	/// <summary>Starts the query state of a select over an item type.</summary>
	public interface IQueryDataInfoFactory
	{
		Core.QueryDataInfo Create(ItemTypeInfo itemType, IList<SelectedColumnInfo> selectedColumns);
	}

	/// <summary>Each select starts with the values its secured function calls take, for the current user.</summary>
	public class QueryDataInfoFactory(Abstractions.Internal.IPermissions permissions, Abstractions.Internal.ILogonUserInfo logonUserInfo) : IQueryDataInfoFactory
	{
		public Core.QueryDataInfo Create(ItemTypeInfo itemType, IList<SelectedColumnInfo> selectedColumns)
		{
			var queryDataInfo = new Core.QueryDataInfo(itemType, selectedColumns);
			queryDataInfo.AddSecuredFunctionParameters(permissions.CurrentSecurityPermissions, logonUserInfo.ArasUserId);
			return queryDataInfo;
		}
	}
}
