/*
 * Reports whether the feature tree has expired. It builds an IsFeatureTreeExpired checker with the
 * injected error lookup and returns IsExpired's result as a string; nothing on the action itself
 * is read.
 */
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Autofac;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core;

namespace Aras.Server.Client.SoapActions
{
    internal sealed class IsFeatureExpiredHandler : IActionHandler<IsFeatureExpired, string>
    {
        private readonly IErrorLookup _errorLookup;

        public IsFeatureExpiredHandler(IErrorLookup errorLookup)
        {
            _errorLookup = errorLookup;
        }

        public string Invoke(IsFeatureExpired action)
        {
            return new IsFeatureTreeExpired(_errorLookup).IsExpired().ToString();
        }
    }
}
