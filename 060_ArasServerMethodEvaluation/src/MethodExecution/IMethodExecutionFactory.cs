/*
 * Contract that maps event-specific data to the action that runs a method execution context.
 */
using System;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.MethodEvaluation.MethodExecution
{
  internal interface IMethodExecutionFactory
  {
    Action<MethodExecutionContext> GetMethodExecutionLambda(EventSpecificData eventSpecificData);
  }
}
