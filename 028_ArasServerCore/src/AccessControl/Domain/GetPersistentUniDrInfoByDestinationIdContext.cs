/*
 * Wraps a single destination item id, set by the constructor and exposed read-only.
 */
namespace Aras.Server.Core.AccessControl.Domain
{
    internal class GetPersistentUniDrInfoByDestinationIdContext
    {       
        public GetPersistentUniDrInfoByDestinationIdContext(string destinationId)
        {
            DestinationId = destinationId;            
        }

        public string DestinationId { get; }
    }
}
