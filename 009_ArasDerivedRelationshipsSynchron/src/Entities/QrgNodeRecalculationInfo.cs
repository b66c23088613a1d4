/*
 * Holds a recalculation mode together with the predecessors that an incremental recalculation
 * should use.
 */
using System.Collections.Generic;

namespace Aras.DerivedRelationships.Synchronization.Entities
{
    internal class QrgNodeRecalculationInfo
    {
        private QrgNodeRecalculationMode recalculationMode = QrgNodeRecalculationMode.None;

        internal QrgNodeRecalculationMode RecalculationMode
        {
            get
            {
                return recalculationMode;
            }

            set
            {
                // Full and None make the predecessor list irrelevant, so it is cleared. This
                // happens before the mode is stored, even if the mode is unchanged. Incremental
                // keeps any entries already collected.
                if (value == QrgNodeRecalculationMode.Full || value == QrgNodeRecalculationMode.None)
                {
                    IncrementByPredecessors.Clear();
                }

                recalculationMode = value;
            }
        }

        /// <summary>
        /// The list is created once and can only be changed in place.
        /// </summary>
        internal List<QualifiedItem> IncrementByPredecessors { get; } = new List<QualifiedItem>();
    }
}
