namespace Aras.Server.Core
{
    /// <summary>
    /// What a lookup criteria names: an item type by name or by id. ID, ById, NAME and ByName are
    /// the spellings other callers use for the same two.
    /// </summary>
    public enum CriteriaType
    {
        Name,
        Id,
        Property,
        NAME = Name,
        ByName = Name,
        ID = Id,
        ById = Id,
    }
}
