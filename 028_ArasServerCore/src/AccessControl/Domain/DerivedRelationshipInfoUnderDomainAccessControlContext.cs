/*
 * Context holding only a destination item type id, set by the constructor and read-only
 * afterwards.
 */
namespace Aras.Server.Core.AccessControl.Domain
{
    internal sealed class DerivedRelationshipInfoUnderDomainAccessControlContext
    {
        public string DestinationItemTypeId { get; }

        public DerivedRelationshipInfoUnderDomainAccessControlContext(string destinationItemTypeId)
        {
            DestinationItemTypeId = destinationItemTypeId;
        }
    }
}
