/*
 * Holds the conversion settings in serializable form: two force-mode concurrency limits and the
 * processing cycles, exposed through IConversionSettings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Aras.ConversionFramework.Settings;

namespace Aras.Server.Agent.Configuration
{
    [DataContract]
    public class Conversion : IConversionSettings
    {
        [DataMember]
        public int ForceModeMaxConcurrentTasksCount { get; set; }

        [DataMember]
        public int ForceModeMaxConcurrentCyclesCount { get; set; }

        [DataMember]
        public IEnumerable<IProcessingCycleSettings> ProcessingCycles { get; set; }
    }
}
