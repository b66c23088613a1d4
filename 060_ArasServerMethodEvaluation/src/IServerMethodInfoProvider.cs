/*
 * Contract that resolves the assembly info for a cached method, with the triggering event's
 * specific data as a second input.
 */
using Aras.Cryptography;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.MethodEvaluation.MethodConfig;
using Aras.Server.MethodEvaluation.MethodExecution;
using Aras.Server.MethodEvaluation.MethodTemplates;
using Aras.Server.MethodEvaluation.MethodTypes;

namespace Aras.Server.MethodEvaluation
{
  internal interface IServerMethodInfoProvider
  {
    ServerMethodAssemblyInfo GetAssemblyInfo(CacheMethodInfo method, EventSpecificData eventSpecificData);
  }
}
