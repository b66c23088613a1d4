using System.Collections.Generic;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>Keeps the generations of versionable items consistent.</summary>
	public interface IVersionItem
	{
		/// <summary>
		/// For each item the criteria select, sets is_current on the last generation of its version
		/// family (same config_id) and clears it on the others.
		/// </summary>
		void EnsureCurrentFlagIsSetOnLastItemGeneration(ItemTypeInfo itemType, ItemCriteria criteria);

		/// <summary>
		/// Points the named properties of the source rows (srcIds) at the latest generation of the
		/// items they now reference (relatedIds, one per source row).
		/// </summary>
		void FloatItems(ItemTypeInfo relatedItemType, ItemTypeInfo srcItemType, string[] propertyNames, IList<string> relatedIds, IList<string> srcIds);
	}
}
