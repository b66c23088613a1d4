/*
 * Holds the event handler method template name as one internal constant, so code in this assembly
 * shares a single string.
 */
using System;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.MethodEvaluation.Compilers.Abstractions;
using Aras.Server.MethodEvaluation.MethodExecution;
using Aras.Server.MethodEvaluation.MethodTemplates;

namespace Aras.Server.MethodEvaluation
{
  internal static class MethodEvaluatorConstants
  {
    internal const string EventHandlerMethodTemplateName = "CSharp:Aras.Public.Events.EventHandler<T>";
  }
}
