/*
 * Defines a categorized rule that reports whether a given violation suppression context satisfies
 * it.
 */
namespace Aras.Server.ItemAnalysis.Suppressions
{
	internal interface ISuppressedRule
	{
		string Category { get; }

		bool IsSatisfiedBy(ViolationSuppressionContext context);
	}
}
