/*
 * Holds two constant placeholder names, one for a single parameter and one for a parameter list.
 */
namespace Aras.Server.ItemAnalysis.Suppressions
{
  internal class WhereSuppressionTemplate
  {
    public const string ParameterName = "@Parameter";
    public const string ParametersListName = "@ParametersList";

    public WhereSuppressionTemplate()
    {
    }
  }
}
