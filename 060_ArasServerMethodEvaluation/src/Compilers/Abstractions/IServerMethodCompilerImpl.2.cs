/*
 * Contract for the low-level step that compiles prepared options into a result.
 */
namespace Aras.Server.MethodEvaluation.Compilers.Abstractions
{
  internal interface IServerMethodCompilerImpl
  {
    ServerMethodCompilationResult Compile(ServerMethodCompilationOptions options);
  }
}
