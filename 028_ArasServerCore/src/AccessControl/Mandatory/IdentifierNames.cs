/*
 * Holds the fully qualified method names that policy expressions may call; visitors and code
 * generators compare a call's method name against these strings to decide how to translate it.
 */
namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal class IdentifierNames
	{
		internal const string CurrentUserIsMemberOf = "MacPolicy.CurrentUser.IsMemberOf";
		internal const string StringContains = "MacPolicy.String.Contains";

		internal const string CollectionIsEmpty = "MacPolicy.Collection.IsEmpty";
		internal const string CollectionOverlaps = "MacPolicy.Collection.Overlaps";
		internal const string CollectionContains = "MacPolicy.Collection.Contains";

		internal const string CurrentItemHasUserVisibility = "MacPolicy.CurrentItem.HasUserVisibilityPolicyAccess";

		/// <summary>
		/// The classification and x-property checks come in item and user pairs, and each member of
		/// a pair is mapped to the entity whose data it reads.
		/// </summary>
		internal const string CurrentItemIsClassifiedByXClass = "MacPolicy.CurrentItem.IsClassifiedByXClass";
		internal const string CurrentItemIsXPropertyDefined = "MacPolicy.CurrentItem.IsXPropertyDefined";

		internal const string CurrentUserIsClassifiedByXClass = "MacPolicy.CurrentUser.IsClassifiedByXClass";
		internal const string CurrentUserIsXPropertyDefined = "MacPolicy.CurrentUser.IsXPropertyDefined";
	}
}
