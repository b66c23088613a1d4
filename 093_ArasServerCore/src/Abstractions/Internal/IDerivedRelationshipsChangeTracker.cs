namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// The item changes of the request that derived relationships depend on.
	/// </summary>
	public interface IDerivedRelationshipsChangeTracker
	{
		/// <summary>Told before an action changes the items (IChangeTracker hands each action on).</summary>
		void BeforeAction(string actionName, ChangeType changeType, ItemTypeInfo itemType, string[] idlist);

		/// <summary>Told after the action changed them.</summary>
		void AfterAction(ChangeType changeType, ItemTypeInfo itemType, string[] idlist);

		/// <summary>Brings the derived relationships up to date with the tracked changes, inside the transaction.</summary>
		void FlushTracks();
	}
}
