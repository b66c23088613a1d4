/*
 * Category strings that group reported diagnostics into security or design.
 */
namespace Aras.Analyzers
{
  internal static class DiagnosticCategory
  {
    public const string Security = "Aras.Security";
    public const string Design = "Aras.Design";
  }
}
