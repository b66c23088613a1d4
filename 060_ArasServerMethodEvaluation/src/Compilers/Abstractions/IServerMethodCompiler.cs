/*
 * Contract for compiling a cached method with event data, with a flag that chooses whether errors
 * throw.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.MethodEvaluation.Compilers.Abstractions
{
  internal interface IServerMethodCompiler
  {
    CompilationSummary CompileMethod(CacheMethodInfo method, EventSpecificData eventSpecificData, bool throwOnError);
  }
}
