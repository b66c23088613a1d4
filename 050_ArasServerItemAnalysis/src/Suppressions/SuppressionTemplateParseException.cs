/*
 * Exception for a where-suppression template that cannot be parsed as SQL. Its message is a fixed
 * text, or that text with the template embedded in quotes, optionally with an inner exception.
 * WhereAttributeSuppressedRule throws it from its constructor when the template has parse errors.
 */
using System;
using System.Globalization;

namespace Aras.Server.ItemAnalysis.Suppressions
{
  internal sealed class SuppressionTemplateParseException : SuppressionParseException
  {
    private const string SupressionTemplateParseMessage = "Error occurred during parsing SQL violation suppression template.";
    private const string SupressionTemplateParseMessageFormat = "Error occurred during parsing SQL violation suppression template: \"{0}\".";

    public SuppressionTemplateParseException()
      : base(SupressionTemplateParseMessage)
    {
    }

    /// <summary>
    /// For example, a template "a = " gives: Error occurred during parsing SQL violation
    /// suppression template: "a = ".
    /// </summary>
    public SuppressionTemplateParseException(string supressionTemplate)
      : base(string.Format(CultureInfo.InvariantCulture, SupressionTemplateParseMessageFormat, supressionTemplate))
    {
    }

    public SuppressionTemplateParseException(string supressionTemplate, Exception innerException)
      : base(string.Format(CultureInfo.InvariantCulture, SupressionTemplateParseMessageFormat, supressionTemplate), innerException)
    {
    }
  }
}
