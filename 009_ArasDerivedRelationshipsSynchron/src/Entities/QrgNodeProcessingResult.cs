/*
 * Collects the root ids gathered for one node while it is processed, along with flags the caller
 * sets.
 */
using System;
using System.Collections.Generic;

namespace Aras.DerivedRelationships.Synchronization.Entities
{
    internal class QrgNodeProcessingResult
    {
        /// <summary>
        /// Starts empty and is filled by the caller.
        /// </summary>
        internal HashSet<string> RootsUnion { get; } = new HashSet<string>();

        internal QrgNodeProcessingResult(QrgNode qrgNode)
        {
            // A null node throws here, so IsRootSetExtended can always reach NewRootSetIds.
            QrgNode = qrgNode ?? throw new ArgumentNullException(nameof(qrgNode));
            IsRootSetChanged = false;
            IsRequiredOrigSuccessorsProcessing = false;
        }

        internal QrgNode QrgNode { get; }

        public bool IsRootSetChanged { get; set; }

        public bool IsRequiredOrigSuccessorsProcessing { get; set; }

        internal bool IsRootSetExtended
        {
            get
            {
                // True only when the union has every current id plus at least one more, e.g. {a}
                // against {a,b} is true, and {a} against {a} is false.
                return RootsUnion.IsProperSupersetOf(QrgNode.NewRootSetIds);
            }
        }
    }
}
