/*
 * Contract that runs a cached method against input and output XML documents, with event data, a
 * permissions mode and an evaluation action.
 */
using System;
using System.Xml;
using Aras.IOME;
using Aras.Server.Core;

namespace Aras.Server.MethodEvaluation.MethodExecution
{
  internal interface IMethodEvaluatorImpl
  {
    void ExecuteMethodImplementation(
      CacheMethodInfo meth,
      XmlDocument inDom,
      XmlDocument outDom,
      object eventData,
      CheckPermissionsMode permissionsMode,
      Action doEvalAction
    );
  }
}
