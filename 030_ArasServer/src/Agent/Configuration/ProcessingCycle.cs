/*
 * Serializable settings for one processing cycle, implementing IProcessingCycleSettings: database,
 * user, interval, maximum batch size and the conversion rule it runs.
 */
using System.Runtime.Serialization;
using Aras.ConversionFramework.Settings;

namespace Aras.Server.Agent.Configuration
{
    [DataContract]
    public class ProcessingCycle : IProcessingCycleSettings
    {
        [DataMember]
        public string DB { get; set; }

        [DataMember]
        public string User { get; set; }

        [DataMember]
        public int Interval { get; set; }

        [DataMember]
        public int MaxBatch { get; set; }

        [DataMember]
        public string ConversionRuleName { get; set; }
    }
}
