using System.Collections.Generic;

namespace Aras.Server.Core
{
	/// <summary>The permission a user lacks, on which item type and for which item ids.</summary>
	public class FailedPermissionDetails
	{
		public FailedPermissionDetails(PermissionType permissionType, string itemTypeName, IList<string> ids)
		{
			PermissionType = permissionType;
			ItemTypeName = itemTypeName;
			Ids = ids;
		}

		public PermissionType PermissionType { get; }

		public string ItemTypeName { get; }

		public IList<string> Ids { get; }
	}
}
