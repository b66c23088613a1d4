/*
 * Holds a property's id and name, both set only through the constructor and read-only outside the
 * class.
 */
namespace Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints.DTO;

public class ItemPropertyForUsageCheck
{
    public ItemPropertyForUsageCheck(string id, string name)
    {
        Id = id;
        Name = name;
    }

    public string Id { get; private set; }
    public string Name { get; private set; }
}
