/*
 * Immutable, serializable item attribute definition holding an id, its defining item type id, a
 * property name and a derived relationship. DerivedRelationshipInfo is also [Serializable], which
 * serializing this object requires.
 */
namespace Aras.Server.Core
{
    [System.Serializable]
    internal sealed class ItemAttributeDefinitionInfo
    {
        public ItemAttributeDefinitionInfo(string id, string definedOnItemTypeId,
            Aras.Server.Core.AccessControl.Domain.DerivedRelationshipInfo derivedRelationshipInfo, string propertyName)
        {
            this.Id = id;
            this.DefinedOnItemTypeId = definedOnItemTypeId;
            this.DerivedRelationshipInfo = derivedRelationshipInfo;
            this.PropertyName = propertyName;
        }
		
        public string Id { get; }
        public string DefinedOnItemTypeId { get; }
        public Aras.Server.Core.AccessControl.Domain.DerivedRelationshipInfo DerivedRelationshipInfo { get; }
        public string PropertyName { get; }
    }
}
