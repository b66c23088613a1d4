/*
 * Category selects the violations a rule may cover; IsSatisfiedBy decides each one.
 */
namespace Aras.Server.ItemAnalysis.Suppressions
{
  internal interface ISuppressedRule
  {
    string Category { get; }

    bool IsSatisfiedBy(ViolationSuppressionContext context);
  }
}
