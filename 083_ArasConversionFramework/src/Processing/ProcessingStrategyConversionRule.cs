/*
 * Limits both task queries to one conversion rule, matched by name.
 */
using Aras.IOM;
using Aras.Server.DateTimeUtils;

namespace Aras.ConversionFramework.Processing
{
    internal class ProcessingStrategyConversionRule : ProcessingStrategyBase
    {
        internal string ConversionRuleName { get; set; }

        public ProcessingStrategyConversionRule(IServerConnection serverConnection, string conversionRuleName)
            : base(serverConnection, new DateTimeProvider())
        {
            ConversionRuleName = conversionRuleName;
        }

        protected override string GetAdditionalWhereQuery()
        {
            // No name means no filter, the same as the base strategy.
            if (string.IsNullOrEmpty(ConversionRuleName))
            {
                return string.Empty;
            }

            // Single quotes are doubled so the name stays one SQL literal; for example, A'B
            // becomes 'A''B'.
            return $" crule.[NAME] = '{ConversionRuleName.Replace("'", "''")}'";
        }
    }
}
