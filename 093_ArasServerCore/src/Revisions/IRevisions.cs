namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>The revision sequence of an item type (its Revisions item), such as A, B, C.</summary>
	public interface IRevisions
	{
		/// <summary>The first revision of the item type's sequence.</summary>
		string GetFirstRevision(ItemTypeInfo itemType);

		/// <summary>Throws InnovatorServerException when the revision is not in the item type's sequence.</summary>
		void ValidateRevision(ItemTypeInfo itemType, string revision);
	}
}
