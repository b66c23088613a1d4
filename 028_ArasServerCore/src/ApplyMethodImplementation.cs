using System.Xml;
using Aras.IOME;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>
    /// Runs the server Method named by the action of the request's item, with the request as its
    /// context and its answer or fault in the response. Apply checks that the caller may run it (an
    /// identity of execution_allowed_to, or a root identity); ApplyMethodInternal, which the server
    /// calls for its own steps, does not.
    /// </summary>
    internal sealed class ApplyMethodImplementation : IApplyMethod
    {
        private readonly ICacheMethod _cacheMethod;
        private readonly Lazy<IMethodEvaluator> _methodEvaluator;
        private readonly IErrorLookup _errorLookup;

        public ApplyMethodImplementation(ICacheMethod cacheMethod, Lazy<IMethodEvaluator> methodEvaluator, IErrorLookup errorLookup)
        {
            _cacheMethod = cacheMethod;
            _methodEvaluator = methodEvaluator;
            _errorLookup = errorLookup;
        }

        public void ApplyMethodInternal(XmlDocument requestDom, XmlDocument responseDom) => Apply(requestDom, responseDom, CheckPermissionsMode.None);

        public void Apply(XmlDocument requestDom, XmlDocument responseDom) => Apply(requestDom, responseDom, CheckPermissionsMode.Default);

        private void Apply(XmlDocument requestDom, XmlDocument responseDom, CheckPermissionsMode permissionsMode)
        {
            try
            {
                string methodName = requestDom.GetNotNullRequestItem(_errorLookup).GetAttribute("action");
                string methodId = _cacheMethod.GetMethodIdByName(methodName);
                if (string.IsNullOrEmpty(methodId))
                {
                    responseDom.SetErrorMessage(FaultCodes.Aras_GeneralServerFault, _errorLookup.Lookup("ExecuteMethodByName_methodNotFound", methodName));
                    return;
                }

                _methodEvaluator.Value.ExecuteMethod(_cacheMethod.GetMethodInfo(methodId), requestDom, responseDom, EventSpecificData.None, null, permissionsMode);
            }
            catch (InnovatorServerException exception)
            {
                exception.ToSoapFault(responseDom);
            }
        }
    }
}
