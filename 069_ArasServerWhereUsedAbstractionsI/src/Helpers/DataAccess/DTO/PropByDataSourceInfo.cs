/*
 * Positional record pairing a property's name and id with its item type's name, id, implementation
 * type and instance data.
 */
namespace Aras.Server.WhereUsed.Abstractions.Internal.Helpers.DataAccess.DTO;

public record PropByDataSourceInfo(string PropertyName, string PropertyId, string ItemTypeName, string ItemTypeId, string ImplementationType, string InstanceData)
{
}
