namespace Aras.Server.Core
{
    /// <summary>
    /// What a lookup criteria names: an item type by name or by id.
    /// </summary>
    public enum CriteriaType
    {
        Name,
        Id,
        Property,
    }
}
