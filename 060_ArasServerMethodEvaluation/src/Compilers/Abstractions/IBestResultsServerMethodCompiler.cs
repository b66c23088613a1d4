/*
 * Contract for getting a method's best compilation summary from its cached info.
 */
using Aras.Server.Core;

namespace Aras.Server.MethodEvaluation.Compilers.Abstractions
{
  internal interface IBestResultsServerMethodCompiler
  {
    CompilationSummary GetBestCompilationResults(CacheMethodInfo method);
  }
}
