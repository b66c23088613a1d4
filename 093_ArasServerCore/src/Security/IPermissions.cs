namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// The access checks of the current request: the user's identities and the secured reads of
	/// item tables.
	/// </summary>
	public interface IPermissions
	{
		ISecurityPermissions CurrentSecurityPermissions { get; }

		/// <summary>Writes the logged-on user's id, type, login, database, password hash algorithm and i18n context into responseDom.</summary>
		void ValidateUser(System.Xml.XmlDocument validateDom, System.Xml.XmlDocument responseDom);

		/// <summary>Writes the current user's identity ids, comma-separated, as the Result of responseDom.</summary>
		void GetIdentityList(System.Xml.XmlDocument itemDom, System.Xml.XmlDocument responseDom);

		/// <summary>
		/// The secured function call that reads the item type's table filtered to the rows the
		/// current user may access; its parameters go into queryDataInfo. A null permType reads with
		/// the type's default permission.
		/// </summary>
		string GetSecuredFunctionClauseForItemType(string permType, ItemTypeInfo itemType, QueryDataInfo queryDataInfo);

		/// <summary>
		/// Sets the permission of the relationships of the items (and theirs, down the structure) that
		/// take their access from their source; propsForUpdate are further columns to set.
		/// </summary>
		void UpdateRelationshipsPerms(string itemTypeId, string[] idList, string newPermissionId, bool includeForAll, System.Collections.Generic.Dictionary<string, string> propsForUpdate);

		/// <summary>The permission a new item of the type gets when the request names none.</summary>
		string CalculatePermissionIdForAddItem(ItemTypeInfo itemType, LifeCycleMapInfo defaultLcMap);

		/// <summary>Throws InsufficientPermissionsException unless the user has the permission on every item of the list.</summary>
		void CheckPermissions(ItemTypeInfo itemType, string[] idList, PermissionType permissionType);
	}
}
