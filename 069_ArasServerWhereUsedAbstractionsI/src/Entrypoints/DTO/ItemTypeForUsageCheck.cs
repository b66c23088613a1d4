/*
 * Holds an item type's instance data and id, plus a list of properties to check for usage.
 */
namespace Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints.DTO;

public class ItemTypeForUsageCheck
{
    public ItemTypeForUsageCheck(string instanceData, string itemtypeId)
    {
        InstanceData = instanceData;
        ItemTypeId = itemtypeId;
    }

    public string InstanceData { get; private set; }
    public string ItemTypeId { get; private set; }
    /// <summary>
    /// Starts empty rather than null; the private setter blocks reassignment, but callers can still
    /// add entries.
    /// </summary>
    public List<ItemPropertyForUsageCheck> Props { get; private set; } = [];
}
