/*
 * Compiler variant that emits the compilation held by a CompilationWithAnalyzers. It then blocks
 * on the analyzer diagnostics and returns them followed by the emit diagnostics.
 */
using Microsoft.CodeAnalysis.Diagnostics;

namespace Aras.Server.MethodEvaluation.Compilers.Roslyn
{
  internal class RoslynWithAnalyzersCompiler : RoslynCompiler
  {
    private readonly CompilationWithAnalyzers _compilationWithAnalyzers;

    /// <summary>
    /// A null argument reaches the base as a null compilation, which throws ArgumentNullException.
    /// </summary>
    public RoslynWithAnalyzersCompiler(CompilationWithAnalyzers compilation, RoslynCompilationPayload payload) : base(compilation?.Compilation, payload)
    {
      _compilationWithAnalyzers = compilation;
    }

    public override RoslynCompilationResult Compile()
    {
      var compilationResult = DoCompile(_compilationWithAnalyzers.Compilation, out var dllBytes, out var pdbBytes);
      var diagnostics = _compilationWithAnalyzers.GetAnalyzerDiagnosticsAsync().Result;
      return new RoslynCompilationResult(compilationResult, diagnostics.AddRange(compilationResult.Diagnostics), dllBytes, pdbBytes);
    }
  }
}
