/*
 * Exception naming a suppression category that has no known rule; with a category X, its message
 * reads "Unknown suppression rule: X". The parameterless constructor sets no message of its own.
 */
using System;
using System.Globalization;

namespace Aras.Server.ItemAnalysis.Suppressions
{
  internal sealed class UnknownSuppressionException : SuppressionParseException
  {
    private const string UnknownSuppressionMessageFormat = "Unknown suppression rule: {0}";

    public UnknownSuppressionException()
    {
    }

    public UnknownSuppressionException(string category)
      : base(string.Format(CultureInfo.InvariantCulture, UnknownSuppressionMessageFormat, category))
    {
    }

    public UnknownSuppressionException(string category, Exception innerException)
      : base(string.Format(CultureInfo.InvariantCulture, UnknownSuppressionMessageFormat, category), innerException)
    {
    }
  }
}
