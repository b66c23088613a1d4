/*
 * Sends a conversion task to a conversion server. It picks a server query based on whether the
 * task has a file and whether it runs as creator, then asks for request parameters for that query,
 * failing with a localized error when none are found. Otherwise it resolves the server URL and
 * reads the protocol info from the discovery document. It then bundles the user credentials,
 * database, loopback URL and task into a context and starts the convert operation as a first try,
 * in the requested blocking mode.
 */
using System;

using Aras.ConversionFramework.Models;
using Aras.ConversionFramework.Models.DAL;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.Mediator;
using Aras.Server.Conversion.Abstractions.Internal.Activities.StandardConverter;
using Aras.Server.Conversion.Models;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Conversion.Activities
{
    internal sealed class InvokeStandardConverterHandler : IActionHandler<InvokeStandardConverter>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IServerEnvironment _serverEnvironment;
        private readonly IDiscoveryDocumentProvider _discoveryDocumentProvider;
        private readonly IActionProcessor _actionProcessor;

        public InvokeStandardConverterHandler(
            IErrorLookup errorLookup,
            ILogonUserInfo logonUserInfo, 
            IServerEnvironment serverEnvironment,
            IDiscoveryDocumentProvider discoveryDocumentProvider,
            IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _logonUserInfo = logonUserInfo;
            _serverEnvironment = serverEnvironment;
            _discoveryDocumentProvider = discoveryDocumentProvider;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(InvokeStandardConverter action)
        {
            string conversionServerQuery = _actionProcessor.Process(
                    new GetConversionServerQueryAction(!string.IsNullOrEmpty(action.Ctask.FileID), action.AsCreator));
            
            ConversionRequestParameters conversionRequestParameters = _actionProcessor.Process(new AskConversionRequestParameters(action.Ctask, conversionServerQuery));

            if (conversionRequestParameters == null)
            {
                // A null result means no conversion server was matched, and the message names the
                // task ID and the rule's converter type.
                throw new InvalidOperationException(_errorLookup.Lookup(
                    "Conversion_MissedConversionServer",
                    action.Ctask.ID,
                    action.Ctask.Rule.ConverterType.Name));
            }

            // The URL pattern goes through TransformUrl before parsing, and the Uri constructor
            // throws if the transformed text is not an absolute URI.
            Uri urlPattern = new Uri(_serverEnvironment.TransformUrl(conversionRequestParameters.UrlPattern));
            ProtocolInfo protocolInfo = _discoveryDocumentProvider.GetDiscoveryDocument().ProtocolInfo;
            
            ConversionOperationContext conversionOperationContext = new ConversionOperationContext(
                _logonUserInfo.ArasUser, _logonUserInfo.ArasUserPassword, conversionRequestParameters.DbName,
                _serverEnvironment.LoopbackUrl, action.InDom, action.Ctask, conversionRequestParameters);

            // This handler only ever starts the operation with IsFirstTry set.
            _actionProcessor.Process(new RunConvertOperationAction(
                conversionOperationContext, 
                urlPattern,
                protocolInfo,
                IsFirstTry: true,
                action.EnableNonblockingMode));
        }
    }
}
