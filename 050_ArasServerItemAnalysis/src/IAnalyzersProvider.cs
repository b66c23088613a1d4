/*
 * Supplies the set of item analyzers that are to be run.
 */
using System.Collections.Generic;

namespace Aras.Server.ItemAnalysis
{
  internal interface IAnalyzersProvider
  {
    IReadOnlyCollection<IItemAnalyzer> GetAnalyzers();
  }
}
