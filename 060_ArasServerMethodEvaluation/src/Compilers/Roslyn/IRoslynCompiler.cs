/*
 * Contract for a compiler that emits its prepared compilation into a result.
 */
namespace Aras.Server.MethodEvaluation.Compilers.Roslyn
{
  internal interface IRoslynCompiler
  {
    RoslynCompilationResult Compile();
  }
}
