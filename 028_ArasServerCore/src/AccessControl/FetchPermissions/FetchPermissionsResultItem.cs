/*
 * Holds one item id and its user set, which starts empty and grows as callers add to it; the set
 * ignores duplicate ids.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
	internal class FetchPermissionsResultItem
	{
		public FetchPermissionsResultItem(string itemId)
		{
			ItemId = itemId;
			UserIds = new HashSet<string>();
		}

		internal string ItemId { get; }

		internal ISet<string> UserIds { get; }
	}
}
