/*
 * Bundles a destination item id with its item type id; the constructor sets both once and they are
 * only read afterwards.
 */
namespace Aras.Server.Core.AccessControl.Domain
{
    internal class GetNonPersistentUniDrInfoByDestinationIdContext
    {
        public GetNonPersistentUniDrInfoByDestinationIdContext(string destinationId, string destinationItemTypeId)
        {
            DestinationId = destinationId;
            DestinationItemTypeId = destinationItemTypeId;
        }

        public string DestinationId { get; }

        public string DestinationItemTypeId { get; }
    }
}
