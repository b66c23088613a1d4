namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// The access checks of the current request: the user's identities and the secured reads of
	/// item tables.
	/// </summary>
	public interface IPermissions
	{
		ISecurityPermissions CurrentSecurityPermissions { get; }

		/// <summary>
		/// The secured function call that reads the item type's table filtered to the rows the
		/// current user may access; its parameters go into queryDataInfo. A null permType reads with
		/// the type's default permission.
		/// </summary>
		string GetSecuredFunctionClauseForItemType(string permType, ItemTypeInfo itemType, QueryDataInfo queryDataInfo);
	}
}
