/*
 * Points to the XML node where a violation was found, with None for violations that have no node.
 */
using System;
using System.Xml;

namespace Aras.Server.ItemAnalysis
{
    /// <summary>
    /// XML node where a violation was found.
    /// </summary>
    internal class ViolationLocation : IEquatable<ViolationLocation>
    {
        public ViolationLocation(XmlNode node)
        {
            Node = node;
        }

        public XmlNode Node { get; }

        public static ViolationLocation None { get; } = new ViolationLocation(null);

        public override string ToString()
        {
            // Falls back to fixed text when there is no node.
            return Node?.OuterXml ?? "Location isn't available";
        }

        public bool Equals(ViolationLocation other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Nodes are compared through object.Equals, so two locations with null nodes are
            // equal.
            return Equals(Node, other.Node);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type check, so an instance of a subclass never equals a ViolationLocation.
            if (obj.GetType() != typeof(ViolationLocation))
            {
                return false;
            }

            return Equals((ViolationLocation)obj);
        }

        public override int GetHashCode()
        {
            // A null node hashes to 0, which is the hash of None.
            return Node?.GetHashCode() ?? 0;
        }
    }
}
