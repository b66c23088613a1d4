/*
 * Immutable record of one applied domain access control permission. It links a departure item and
 * its item type to a DAC and a DRF, each given by id and name. It also holds a destination
 * lifecycle state id and the chosen subdomain permission, by id and name. The constructor sets
 * every value once, and the values are only read afterwards.
 */
namespace Aras.Server.Core.AccessControl.Domain
{
    internal class AppliedDacPermissionInfo
    {
        internal string DepartureId { get; }
        internal string DepartureItemTypeId { get; }
        internal string DacId { get; }
        internal string DacName { get; }
        internal string DrfId { get; }
        internal string DrfName { get; }
        internal string DestinationLifecycleStateId { get; }
        internal string SubdomainPermissionId { get; }
        internal string SubdomainPermissionName { get; }

        internal AppliedDacPermissionInfo(
            string departureId,
            string departureItemTypeId,
            string dacId,
            string dacName,
            string drfId,
            string drfName,
            string destinationLifecycleStateId,
            string subdomainPermissionId,
            string subdomainPermissionName)
        {
            DepartureId = departureId;
            DepartureItemTypeId = departureItemTypeId;
            DacId = dacId;
            DacName = dacName;
            DrfId = drfId;
            DrfName = drfName;
            DestinationLifecycleStateId = destinationLifecycleStateId;
            SubdomainPermissionId = subdomainPermissionId;
            SubdomainPermissionName = subdomainPermissionName;
        }
    }
}
