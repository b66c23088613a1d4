/*
 * Forwards an ExecuteMethodByName action to the injected method evaluator. It passes the error
 * lookup together with the action's input document, output document and method name, and returns
 * the evaluator's boolean unchanged without any checks of its own.
 */
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Autofac;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Client.SoapActions
{
    internal sealed class ExecuteMethodByNameHandler : IActionHandler<ExecuteMethodByName, bool>
    {
        private readonly IMethodEvaluator _methodEvaluator;
        private readonly IErrorLookup _errorLookup;

        public ExecuteMethodByNameHandler(IMethodEvaluator methodEvaluator, IErrorLookup errorLookup)
        {
            _methodEvaluator = methodEvaluator;
            _errorLookup = errorLookup;
        }

        public bool Invoke(ExecuteMethodByName action)
        {
            return _methodEvaluator.ExecuteMethodByName(_errorLookup, action.InDom, action.OutDom, action.MethodName);
        }
    }
}
