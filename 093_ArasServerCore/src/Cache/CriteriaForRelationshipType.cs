namespace Aras.Server.Core
{
    /// <summary>
    /// What a relationship type lookup names: its own id, the id of its relationship item type, or
    /// its name. The other names are the spellings callers use for the same three.
    /// </summary>
    public enum CriteriaForRelationshipType
    {
        Id,
        RelationshipId,
        Name,
        ById = Id,
        SourceItemTypeId = RelationshipId,
        ByName = Name,
        RelTypeName = Name,
        TargetItemTypeName = Name,
    }
}
