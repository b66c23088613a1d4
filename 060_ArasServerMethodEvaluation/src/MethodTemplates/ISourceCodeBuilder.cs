/*
 * Contract that builds source code from a cached method and its assembly info.
 */
using Aras.Server.Core;

namespace Aras.Server.MethodEvaluation.MethodTemplates
{
  internal interface ISourceCodeBuilder
  {
    void BuildSourceCode(ServerMethodAssemblyInfo assemblyInfo, CacheMethodInfo method);
  }
}
