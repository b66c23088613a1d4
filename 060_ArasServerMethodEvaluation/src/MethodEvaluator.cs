/*
 * Runs a stored method through the evaluator implementation, which receives a callback that does
 * the actual work. The callback compiles the method for the event, creates its class with the
 * server connection, and invokes it through the execution lambda chosen for that event. Success is
 * read afterwards from the output document. The by-id and by-name entry points look methods up
 * through the method cache first; by name, an unknown method writes a fault instead of running.
 */
using System;
using System.Xml;
using Aras.IOM;
using Aras.IOME;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.MethodEvaluation.Compilers.Abstractions;
using Aras.Server.MethodEvaluation.MethodExecution;

namespace Aras.Server.MethodEvaluation
{
    /// <summary>
    /// Runs a stored method: after the permission check, its code is compiled for the event (or
    /// taken from the cache), an instance of the compiled class (an Item over the server
    /// connection) is made and called with the connection and both documents.
    /// </summary>
    internal class MethodEvaluator : IMethodEvaluator
    {
        private readonly ICacheMethod _cacheMethod;
        private readonly IServerMethodCompiler _serverMethodCompiler;
        private readonly IMethodEvaluatorImpl _methodEvaluatorImpl;
        private readonly IMethodExecutionFactory _methodExecutionFactory;
        private readonly IServerConnection _serverConnection;

        public MethodEvaluator(ICacheMethod cacheMethod,
            IServerMethodCompiler serverMethodCompiler,
            IMethodEvaluatorImpl methodEvaluatorImpl,
            IMethodExecutionFactory methodExecutionFactory,
            IServerConnection serverConnection)
        {
            _cacheMethod = cacheMethod;
            _serverMethodCompiler = serverMethodCompiler;
            _methodEvaluatorImpl = methodEvaluatorImpl;
            _methodExecutionFactory = methodExecutionFactory;
            _serverConnection = serverConnection;
        }

        public ICacheMethod CacheMethod => _cacheMethod;

        public bool ExecuteMethod(CacheMethodInfo method, XmlDocument inDom, XmlDocument outDom, EventSpecificData eventSpecificData, object eventData, CheckPermissionsMode permissionsMode = default)
        {
            // The callback is handed to the implementation along with the permissions mode; what
            // runs it is up to that implementation.
            _methodEvaluatorImpl.ExecuteMethodImplementation(method, inDom, outDom, eventData, permissionsMode, () =>
            {
                var summary = _serverMethodCompiler.CompileMethod(method, eventSpecificData, true);
                // The compiled type needs a constructor taking the server connection; otherwise
                // Activator throws.
                var methodInstance = Activator.CreateInstance(summary.Type, _serverConnection);
                _methodExecutionFactory.GetMethodExecutionLambda(eventSpecificData)(
                    new MethodExecutionContext(_serverConnection, methodInstance, eventData, inDom, outDom));
            });
            // Success means the output document holds no fault, whatever the method returned.
            return !outDom.HasAnyFault();
        }

        /// <summary>
        /// The boolean result is discarded; callers read faults from outDom.
        /// </summary>
        public void ExecuteMethodById(string methodId, XmlDocument inDom, XmlDocument outDom, EventSpecificData eventSpecificData = EventSpecificData.None, object eventData = null)
            => ExecuteMethod(_cacheMethod.GetMethodInfo(methodId), inDom, outDom, eventSpecificData, eventData);

        public bool ExecuteMethodByName(IErrorLookup errorLookup, XmlDocument inDom, XmlDocument outDom, string methodName)
        {
            var methodId = _cacheMethod.GetMethodIdByName(methodName);
            // A null or empty id writes a general server fault naming the method and returns false
            // without running anything.
            if (string.IsNullOrEmpty(methodId))
            {
                outDom.SetErrorMessage(FaultCodes.Aras_GeneralServerFault, errorLookup.Lookup("ExecuteMethodByName_methodNotFound", methodName));
                return false;
            }

            // The info is fetched again by id, a second cache lookup after the name lookup.
            return ExecuteMethod(_cacheMethod.GetMethodInfo(methodId), inDom, outDom, EventSpecificData.None, null);
        }
    }
}
