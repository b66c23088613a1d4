using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

// This namespace contains JSON definitions and JsonConvert helpers, 
// for serializing connector Keys that are used to uniquely identify connectors on client side
namespace Aras.Server.GraphNavigation
{
    /// <summary>
    /// ConnectorKey is used to identify a connector on client side, it serializes to a json string.
    /// Example (full connectorKey): { "cid": { "id1": "1", "id2": "2" }, pname:':value', itid:'', rname:'', rtid:'',gvcid:'' } 
    /// Note: Empty strings are written to reduce client-side checks if the property exists, also, some fields can be variable
    /// </summary>
    internal class ConnectorKey : System.IEquatable<ConnectorKey>
    {
        [JsonProperty("cid")]
        [JsonConverter(typeof(ConnectorKeyIdConverter))]
        public IDictionary<string, string> ConnectorId { get; set; }
        [JsonProperty("pname")]
        [DefaultValue("")]
        public string PropertyName { get; set; }
        [JsonProperty("itid")]
        [DefaultValue("")]
        public string ItemTypeId { get; set; }
        [JsonProperty("rname")]
        [DefaultValue("")]
        public string RelationshipName { get; set; }
        [JsonProperty("rtid")]
        [DefaultValue("")]
        public string RelationshipTypeId { get; set; }
        [JsonProperty("gvcid")]
        [DefaultValue("")]
        public string GraphViewConnectorId { get; set; }
        public ConnectorKey()
        {
            ConnectorId = new Dictionary<string, string>();
        }

        public static ConnectorKey FromJson(string connectorKeyJson)
        {
            // Fields absent from the JSON keep their constructed values, so ConnectorId stays the
            // empty dictionary set in the constructor.
            return JsonConvert.DeserializeObject<ConnectorKey>(connectorKeyJson);
        }

        // Implemented overridden version of ToString that respects client side expectations
        public override string ToString()
        {
            // Null fields and fields equal to their DefaultValue of "" are both left out. For
            // example, a key with no id pairs and only a property name "x" writes as
            // {"pname":"x"}.
            var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore };
            // To remove default value of ConnectorId from json string
            if (ConnectorId.Count == 0)
            {
                // DefaultValueHandling treats null, not an empty dictionary, as the default here,
                // so "cid":{} would still be written without this exclusion. It is given the C#
                // property name, not "cid".
                settings.ContractResolver = new ExcludePropertyContractResolver(new List<string>() { nameof(ConnectorId) });
            }
            return JsonConvert.SerializeObject(this, settings);
        }

        // Implemented IEquatable interface to compare two connectors for equality
        public bool Equals(ConnectorKey other)
        {
            // For each string field, null and "" count as the same value. Id pairs are compared
            // one by one in enumeration order, so the same pairs enumerated in a different order
            // are not equal. The Count check ends early when the sizes differ.
            var result = other != null && ConnectorId.Count == other.ConnectorId.Count &&
                         System.Linq.Enumerable.SequenceEqual(ConnectorId, other.ConnectorId) &&
                         (string.IsNullOrEmpty(PropertyName) && string.IsNullOrEmpty(other.PropertyName) ||
                          PropertyName == other.PropertyName) &&
                         (string.IsNullOrEmpty(ItemTypeId) && string.IsNullOrEmpty(other.ItemTypeId) ||
                          ItemTypeId == other.ItemTypeId) &&
                         (string.IsNullOrEmpty(RelationshipName) && string.IsNullOrEmpty(other.RelationshipName) ||
                          RelationshipName == other.RelationshipName) &&
                         (string.IsNullOrEmpty(RelationshipTypeId) && string.IsNullOrEmpty(other.RelationshipTypeId) ||
                          RelationshipTypeId == other.RelationshipTypeId) &&
                         (string.IsNullOrEmpty(GraphViewConnectorId) && string.IsNullOrEmpty(other.GraphViewConnectorId) ||
                          GraphViewConnectorId == other.GraphViewConnectorId);
            return result;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Types must match exactly, so an instance of a derived type never equals a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((ConnectorKey)obj);
        }

        // Generated hash code for objects
        public override int GetHashCode()
        {
            // The multiplications below wrap on overflow instead of throwing, even in a checked
            // build.
            unchecked
            {
                var hashCode = 0;
                if (ConnectorId != null)
                {
                    foreach (var idPair in ConnectorId)
                    {
                        // The running hash is multiplied by 397 before each mix, so the same value
                        // in another position gives a different hash. Pairs are taken in the same
                        // order Equals compares them.
                        hashCode = (hashCode * 397) ^ (idPair.Key != null ? idPair.Key.GetHashCode() : 0);
                        hashCode = (hashCode * 397) ^ (idPair.Value != null ? idPair.Value.GetHashCode() : 0);
                    }
                }
                // Null and "" both add 0, matching Equals, which treats them as equal. With no id
                // pairs and all fields empty, the hash is 0.
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty(PropertyName) ? PropertyName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty(ItemTypeId) ? ItemTypeId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty(RelationshipName) ? RelationshipName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty(RelationshipTypeId) ? RelationshipTypeId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty(GraphViewConnectorId) ? GraphViewConnectorId.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
