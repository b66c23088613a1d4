using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

// This namespace contains JSON definitions and JsonConvert helpers, 
// for serializing node keys that are used to uniquely identify nodes on client side
namespace Aras.Server.GraphNavigation
{
    /// <summary>
    /// NodeKey is used to identify a node on client side, it serializes to a json string.
    /// Example (full Node Key): { "nid":{"ID":"1", "ID2":"2", ...}, gvnid: '', tiid:'', titid: ''} 
    /// </summary>
    internal class NodeKey : System.IEquatable<NodeKey>
    {
        [JsonProperty("nid")]
        public IDictionary<string, string> NodeId { get; set; }
        [JsonProperty("gvnid")]
        public string GraphViewNodeId { get; set; }
        [JsonProperty("tiid")]
        public string ItemId { get; set; }
        [JsonProperty("titid")]
        public string ItemTypeId { get; set; }

        public NodeKey()
        {
            // Keeps NodeId non-null for ToString and Equals, which read it without a null check.
            NodeId = new Dictionary<string, string>();
        }

        // Overridden ToString() method that writes the json string directly
        public override string ToString()
        {
            // Unlike ConnectorKey, every field is always written, with null as "". For example:
            // {"nid":{"ID":"1"},"gvnid":"","tiid":"","titid":""}.
            return $"{{\"nid\":{{{string.Join(",", NodeId.Select(idPair => $"\"{idPair.Key}\":\"{idPair.Value}\""))}}},\"gvnid\":\"{GraphViewNodeId}\",\"tiid\":\"{ItemId}\",\"titid\":\"{ItemTypeId}\"}}";
        }

        public static NodeKey FromJson(string nodeKeyJson)
        {
            return JsonConvert.DeserializeObject<NodeKey>(nodeKeyJson);
        }

        // Implemented IEquatable interface to compare two nodes for equality
        public bool Equals(NodeKey other)
        {
            // Null and "" count as equal per field. Id pairs must match in enumeration order as
            // well as count.
            var result = other != null && NodeId.Count == other.NodeId.Count && System.Linq.Enumerable.SequenceEqual(NodeId, other.NodeId) && (string.IsNullOrEmpty(GraphViewNodeId) && string.IsNullOrEmpty(other.GraphViewNodeId) || GraphViewNodeId == other.GraphViewNodeId) && (string.IsNullOrEmpty(ItemId) && string.IsNullOrEmpty(other.ItemId) || ItemId == other.ItemId) && (string.IsNullOrEmpty(ItemTypeId) && string.IsNullOrEmpty(other.ItemTypeId) || ItemTypeId == other.ItemTypeId);
            return result;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Types must match exactly, so derived instances never equal base ones.
            if (obj.GetType() != GetType()) return false;
            return Equals((NodeKey)obj);
        }

        // Generated hash code for objects
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                if (NodeId != null)
                {
                    foreach (var idPair in NodeId)
                    {
                        // Pairs are mixed in enumeration order, the same order Equals compares
                        // them in, and each step multiplies by 397 first.
                        hashCode = (hashCode * 397) ^ (idPair.Key != null ? idPair.Key.GetHashCode() : 0);
                        hashCode = (hashCode * 397) ^ (idPair.Value != null ? idPair.Value.GetHashCode() : 0);
                    }
                }
                // Null and "" both add 0, keeping the hash consistent with Equals.
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty(GraphViewNodeId) ? GraphViewNodeId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty(ItemId) ? ItemId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty(ItemTypeId) ? ItemTypeId.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
