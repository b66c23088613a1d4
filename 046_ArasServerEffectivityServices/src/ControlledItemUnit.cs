/*
 * Wraps a controlled item's XML node together with its regulator expression nodes and a set of
 * child units. Units compare by the item's id, so hash sets treat two units with the same id as
 * one. The id is read from the node's "id" element on first use and then cached.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Aras.Server.Core;

namespace Aras.Server.EffectivityServices
{
    internal class ControlledItemUnit : IEquatable<ControlledItemUnit>
    {
        internal XmlNode ControlledItemNode { get; }
        private string _controlledItemId;
        internal string ControlledItemId
        {
            get
            {
                // If the lookup yields null or empty, nothing is cached and each later call
                // repeats it.
                if (!string.IsNullOrEmpty(_controlledItemId))
                    return _controlledItemId;

                return _controlledItemId = BaseXml.GetNodeElement(ControlledItemNode, "id");
            }
        }

        /// <summary>
        /// Because equality is by id, adding a unit whose id is already present leaves the set
        /// unchanged.
        /// </summary>
        internal HashSet<ControlledItemUnit> SubUnits { get; }

        internal IEnumerable<XmlNode> RegulatorExpressionNodes { get; }

        internal ControlledItemUnit(XmlNode controlledItemNode, IEnumerable<XmlNode> regulatorExpressionNodes)
        {
            ControlledItemNode = controlledItemNode
                ?? throw new ArgumentNullException(nameof(controlledItemNode));
            RegulatorExpressionNodes = regulatorExpressionNodes
                ?? throw new ArgumentNullException(nameof(regulatorExpressionNodes));

            SubUnits = new HashSet<ControlledItemUnit>();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ControlledItemUnit);
        }

        public bool Equals(ControlledItemUnit other)
        {
            if (other == null)
                return false;

            // The comparison is ordinal, so ids that differ only in case count as different units.
            return ControlledItemId.Equals(other.ControlledItemId, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            // The hash uses the same ordinal id as Equals, which keeps HashSet lookups consistent
            // with equality.
            return ControlledItemId.GetHashCode(StringComparison.Ordinal);
        }
    }
}
