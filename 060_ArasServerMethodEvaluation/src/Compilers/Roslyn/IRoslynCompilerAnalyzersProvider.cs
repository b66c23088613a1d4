/*
 * Contract that supplies the diagnostic analyzers to run for a language name such as "C#".
 */
using System.Collections.Immutable;
using Microsoft.CodeAnalysis.Diagnostics;

namespace Aras.Server.MethodEvaluation.Compilers.Roslyn
{
  internal interface IRoslynCompilerAnalyzersProvider
  {
    ImmutableArray<DiagnosticAnalyzer> GetAnalyzers(string language);
  }
}
