/*
 * Contract that turns assembly info and a cached method into the options used to compile that
 * method.
 */
using Aras.Server.Core;
using Aras.Server.MethodEvaluation.Compilers.Roslyn;

namespace Aras.Server.MethodEvaluation.Compilers.Abstractions
{
  internal interface ICompilationConfigurationBuilder
  {
    ServerMethodCompilationOptions GetCompilationConfiguration(ServerMethodAssemblyInfo assemblyInfo, CacheMethodInfo method);
  }
}
