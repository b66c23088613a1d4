/*
 * Extends the base node with predecessors, successors, working root set and recalculation state.
 * The original root set ids are copied into two separate lists, so changes to the working set
 * never reach the original.
 */
using System.Collections.Generic;
using System.Linq;

namespace Aras.DerivedRelationships.Synchronization.Entities
{
    internal class QrgNode : QrgNodeBase
    {
        /// <summary>
        /// Null means not loaded yet. The setter below lets this be assigned only while it is still
        /// null.
        /// </summary>
        private IEnumerable<QualifiedItem> predecessors = null;
        private IEnumerable<QualifiedItem> successors = null;

        internal ICollection<string> NewRootSetIds { get; }

        internal IEnumerable<QualifiedItem> Predecessors
        {
            get
            {
                return predecessors;
            }

            set
            {
                // Assigning again once a value is present throws, so a loaded list cannot be
                // silently replaced.
                if (predecessors != null)
                {
                    throw new System.InvalidOperationException($@"Setter of {nameof(Predecessors)} shouldn't be called if {nameof(Predecessors)} are not null.");
                }

                predecessors = value;
            }
        }

        internal IEnumerable<QualifiedItem> Successors
        {
            get
            {
                return successors;
            }

            set
            {
                // Same set-once rule as Predecessors.
                if (successors != null)
                {
                    throw new System.InvalidOperationException($@"Setter of {nameof(Successors)} shouldn't be called if {nameof(Successors)} are not null.");
                }

                successors = value;
            }
        }

        /// <summary>
        /// Unlike Successors, this can be reassigned any number of times.
        /// </summary>
        internal IEnumerable<QualifiedItem> OriginalSuccessors { get; set; }

        /// <summary>
        /// Each node starts with its own info object, whose mode is None.
        /// </summary>
        internal QrgNodeRecalculationInfo RecalculationInfo { get; set; } = new QrgNodeRecalculationInfo();

        internal QrgNode(QrgNodeBase qrgNodeBase)
            : base(qrgNodeBase.QualifiedItem, qrgNodeBase.OriginalRootSetIds.ToList(), qrgNodeBase.LockMode)
        {
            // This is a second ToList call, so it gives a list separate from the one passed to the
            // base.
            NewRootSetIds = qrgNodeBase.OriginalRootSetIds.ToList();
        }
    }
}
