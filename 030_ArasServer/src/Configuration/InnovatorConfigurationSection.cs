/*
 * Binds the Conversion element of the configuration section and converts it into the serializable
 * InnovatorConversionConfiguration, copying both limits and each processing cycle.
 */
using System.Configuration;
using System.Linq;
using Aras.Server.Agent.Configuration;

namespace Aras.Server.Configuration
{
    public class InnovatorConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("Conversion")]
        public ConversionElement Conversion
        {
            get => (ConversionElement)base["Conversion"];
            set => base["Conversion"] = value;
        }
        
        public static InnovatorConversionConfiguration LoadConversionConfiguration(ConfigurationSection configSection)
        {
          // A null section gives null. A section of any other type makes this cast throw
          // InvalidCastException.
          var instance = (InnovatorConfigurationSection)configSection;
          if (instance == null) return null;

          return new InnovatorConversionConfiguration
          {
            Conversion = new Agent.Configuration.Conversion()
            {
               ForceModeMaxConcurrentTasksCount = instance.Conversion.ForceModeMaxConcurrentTasksCount,
                ForceModeMaxConcurrentCyclesCount = instance.Conversion.ForceModeMaxConcurrentCyclesCount,
                ProcessingCycles = instance.Conversion.ProcessingCycles.Select(pc => new Agent.Configuration.ProcessingCycle()
                {
                    DB = pc.DB,
                    Interval = pc.Interval,
                    MaxBatch = pc.MaxBatch,
                    User = pc.User,
                    ConversionRuleName = pc.ConversionRuleName

                }).ToArray()
            }
          };
        }
    }
}
