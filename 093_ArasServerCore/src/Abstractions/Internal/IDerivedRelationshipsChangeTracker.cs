namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// The item changes of the request that derived relationships depend on.
	/// </summary>
	public interface IDerivedRelationshipsChangeTracker
	{
		/// <summary>Brings the derived relationships up to date with the tracked changes, inside the transaction.</summary>
		void FlushTracks();
	}
}
