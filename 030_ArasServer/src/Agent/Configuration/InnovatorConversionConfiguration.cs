/*
 * Serializable root that wraps the Conversion settings in one data member.
 */
using System.Runtime.Serialization;

namespace Aras.Server.Agent.Configuration
{
    [DataContract]
    public class InnovatorConversionConfiguration
    {
        [DataMember]
        public Conversion Conversion { get; set; }
    }
}
