namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>Builds keyed_name from the item type's keyed name properties.</summary>
	public interface IKeyedName
	{
		/// <summary>True when the item type has keyed name properties, so keyed_name is rebuilt from them.</summary>
		bool IsRebuildKeyedNameRequired(ItemTypeInfo itemType);
	}
}
