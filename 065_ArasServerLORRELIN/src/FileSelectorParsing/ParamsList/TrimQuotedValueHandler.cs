/*
 * Removes the surrounding quotes from a parameter value when its first character is a quote.
 */
namespace Aras.Server.Lorrelin.FileSelectorParsing.ParamsList
{
    using System;
    using Aras.Mediator;

    internal sealed class TrimQuotedValueHandler : IActionHandler<TrimQuotedValue, string>
    {
        public string Invoke(TrimQuotedValue action)
        {
            string value = action.Value;

            if (value.Length >= 2)
            {
                char possibleQuota = value[0];
                if (Constants.PossibleQuotas.Contains(possibleQuota))
                {
                    // Trim strips every leading and trailing copy of that quote, so ''a'' becomes
                    // a.
                    value = value.Trim(possibleQuota);
                }
            }

            return value;
        }
    }
}
