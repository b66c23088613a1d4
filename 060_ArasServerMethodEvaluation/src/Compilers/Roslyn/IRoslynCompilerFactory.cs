/*
 * Contract that builds a ready-to-run compiler from a compilation payload.
 */
namespace Aras.Server.MethodEvaluation.Compilers.Roslyn
{
  internal interface IRoslynCompilerFactory
  {
    IRoslynCompiler Create(RoslynCompilationPayload payload);
  }
}
