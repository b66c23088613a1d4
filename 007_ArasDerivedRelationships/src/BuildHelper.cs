using Aras.Server.Core;

namespace Aras.DerivedRelationships;

/// <summary>
/// Tells whether the database is still being built for derived relationships: while the
/// dr_RelationshipFamily item type or its persistent type property is not defined yet, there is
/// no family to read and the change tracker stands aside.
/// </summary>
internal sealed class BuildHelper
{
    internal bool IsBuildInProgress(ICacheItemType cacheItemType, ICacheProperties cacheProperties)
    {
        var relationshipFamilyItemType = cacheItemType.TryGetItemType(CriteriaType.Name, "dr_RelationshipFamily");
        return relationshipFamilyItemType == null ||
            cacheProperties.GetPropertyInfo(relationshipFamilyItemType.Id, Cache.RelationshipFamilyCommon.DbColumnNameDrsPersistentType) == null;
    }
}
