using System.Collections.Generic;
using Aras.Server.Security;

namespace Aras.Server.Core.ChangeTracker
{
	/// <summary>
	/// One item an action is about to change, with the user's identities as they stood before it
	/// (the initial ids and the grants and revokes made during the request).
	/// </summary>
	public sealed class ItemChange
	{
		public ItemChange(string itemId, string itemTypeId, string action, IReadOnlyCollection<string> userIdentityInitialIds, IReadOnlyDictionary<string, IdentityGrant> userIdentityGrantedIds)
		{
			ItemId = itemId;
			ItemTypeId = itemTypeId;
			Action = action;
			UserIdentityInitialIds = userIdentityInitialIds;
			UserIdentityGrantedIds = userIdentityGrantedIds;
		}

		public string ItemId { get; }

		public string ItemTypeId { get; }

		/// <summary>The action's name as the request gave it (add, edit, delete, ...).</summary>
		public string Action { get; }

		public IReadOnlyCollection<string> UserIdentityInitialIds { get; }

		public IReadOnlyDictionary<string, IdentityGrant> UserIdentityGrantedIds { get; }
	}
}
