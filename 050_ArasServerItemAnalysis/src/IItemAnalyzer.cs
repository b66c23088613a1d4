/*
 * Analyze inspects one item's context and reports violations through it.
 */
namespace Aras.Server.ItemAnalysis
{
  internal interface IItemAnalyzer
  {
    void Analyze(ItemAnalysisContext itemAnalysisContext);
  }
}
