namespace Aras.Server.Core
{
    /// <summary>
    /// What a relationship type lookup names: its own id, the id of its relationship item type, or
    /// its name.
    /// </summary>
    public enum CriteriaForRelationshipType
    {
        Id,
        RelationshipId,
        Name,
    }
}
