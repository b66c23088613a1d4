/*
 * Bundles a destination lifecycle state id with a sequence of UniDrInfo values; the constructor
 * sets both once and they are exposed read-only.
 */
using System.Collections.Generic;


namespace Aras.Server.Core.AccessControl.Domain
{
    internal class GetAppliedDacPermissionInfoContext
    {       
        internal IEnumerable<UniDrInfo> UniDrInfos { get; }
        internal string DestinationLifecycleStateId { get; }

        public GetAppliedDacPermissionInfoContext(
            string destinationLifecycleStateId,
            IEnumerable<UniDrInfo> uniDrInfos)
        {
            DestinationLifecycleStateId = destinationLifecycleStateId;
            UniDrInfos = uniDrInfos;
        }
    }
}
