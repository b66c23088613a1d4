/*
 * Takes tasks of every rule except those that have their own processing cycle in the settings.
 */
using Aras.ConversionFramework.Settings;
using Aras.IOM;
using Aras.Server.DateTimeUtils;
using System.Linq;

namespace Aras.ConversionFramework.Processing
{
    internal class ProcessingStrategyDefault : ProcessingStrategyBase
    {
        internal IConversionSettings ConversionSettings { get; set; }

        public ProcessingStrategyDefault(IServerConnection serverConnection, IConversionSettings conversionSettings)
            : base(serverConnection, new DateTimeProvider())
        {
            ConversionSettings = conversionSettings;
        }

        protected override string GetAdditionalWhereQuery()
        {
            // With no cycles, or with no cycle naming a rule, there is nothing to exclude.
            if (ConversionSettings?.ProcessingCycles == null || ConversionSettings.ProcessingCycles.All(x => string.IsNullOrEmpty(x.ConversionRuleName)))
            {
                return string.Empty;
            }

            // Cycles for rules A and B give NOT crule.[NAME] IN ('A','B'). A cycle with no rule
            // name adds an empty entry.
            return $" NOT crule.[NAME] IN ('{string.Join("','", ConversionSettings.ProcessingCycles.Select(x => x.ConversionRuleName?.Replace("'", "''")))}')";
        }
    }
}
