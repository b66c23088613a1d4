/*
 * Starts a conversion on a remote conversion server without waiting for it and routes the outcome
 * to the result processor. Invoke authenticates an HTTP request property, then launches
 * ExecuteConvertOperationAsync as a discarded task, so the caller returns before the server
 * replies. The async part stores a serialized handling context on the task item and sends the
 * task; in blocking mode it then passes the returned file results on, while in nonblocking mode it
 * only queues the task. If the first try fails in a way that looks like a rejected access token,
 * the whole sequence restarts once with the same authenticator.
 */
using System;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Text.Json;
using System.Threading.Tasks;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Models;
using Aras.IOM;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.Mediator;
using Aras.Server.Conversion.Abstractions.Internal.Activities.StandardConverter;
using Aras.Server.Conversion.Models;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Conversion.Activities.StandardConverter
{
    internal sealed class RunConvertOperationHandler : IActionHandler<RunConvertOperationAction>
    {
        private readonly IInnovatorContext _context;
        private readonly IAuthenticatorFactory _authenticatorFactory;
        private readonly IHandleConversionResultProcessor _handleConversionResultProcessor;
        private readonly IErrorLookup _errorLookup;
        private readonly IConversionServerSender _conversionServerSender;
        private readonly ILogger _logger;

        public RunConvertOperationHandler(
            IInnovatorContext context,
            IAuthenticatorFactory authenticatorFactory,
            IHandleConversionResultProcessor handleConversionResultProcessor,
            IErrorLookup errorLookup,
            IConversionServerSender conversionServerSender,
            ILogger<RunConvertOperationHandler> logger)
        {
            _context = context;
            _authenticatorFactory = authenticatorFactory;
            _handleConversionResultProcessor = handleConversionResultProcessor;
            _errorLookup = errorLookup;
            _conversionServerSender = conversionServerSender;
            _logger = logger;
        }

        /// <summary>
        /// The public entry always starts without an authenticator, so a new impersonation
        /// authenticator is created.
        /// </summary>
        public void Invoke(RunConvertOperationAction action)
        {
            Invoke(action, null);
        }

        /// <summary>
        /// A null authenticator marks the first attempt: one is created for the operation's user
        /// and database with the current token and calls PreAuthenticate, while a retry reuses the
        /// authenticator passed in and calls Authenticate on it instead.
        /// </summary>
        private void Invoke(RunConvertOperationAction action, IAuthenticator authenticator)
        {
            var httpRequestMessageProperty = new HttpRequestMessageProperty();
            if (authenticator == null)
            {
                authenticator = _authenticatorFactory.CreateImpersonateAuthenticator(action.OperationContext.UserName, action.OperationContext.Database,
                    _context.TokenValidationInfo?.Token);
                authenticator.PreAuthenticate(httpRequestMessageProperty);
            }
            else
            {
                authenticator.Authenticate(httpRequestMessageProperty);
            }

            // The task is discarded rather than awaited; its exceptions are all caught inside, so
            // none reach the caller.
            _ = ExecuteConvertOperationAsync(httpRequestMessageProperty, action.OperationContext.Ctask,
                action.OperationContext, action.ConversionServerUrl, action.ProtocolInfo, authenticator, action.IsFirstTry, action.EnableNonblockingMode);
        }

        private async Task ExecuteConvertOperationAsync(
            HttpRequestMessageProperty requestMessage,
            ConversionTask task,
            ConversionOperationContext context,
            Uri conversionServerUrl,
            ProtocolInfo protocolInfo,
            IAuthenticator authenticator,
            bool isFirstTry,
            bool enableNonblockingMode)
        {
            try
            {
                try
                {
                    // The context holds the request user name, the database name and the mode, and
                    // is stored as JSON in the item's conversion_context property before sending.
                    var handleContext = GetHandleConversionResultContext(context, enableNonblockingMode);
                    task.Item.setProperty("conversion_context", JsonSerializer.Serialize(handleContext));

                    if (enableNonblockingMode)
                    {
                        // In nonblocking mode no result is handled here; whatever the server
                        // returns is ignored once the send finishes.
                        await SendTaskToConversionServerNonblockingModeAsync(task, conversionServerUrl, requestMessage);
                        return;
                    }
                    FileConversionResult[] result = await SendTaskToConversionServerBlockingModeAsync(task, conversionServerUrl, requestMessage);
                    HandleConversionResult(context, new ConversionResult(result));
                }
                catch (Exception ex)
                {
                    // Only the first attempt may retry; the retry action carries isFirstTry false,
                    // so a second token failure is reported as a result instead of looping.
                    if (ShouldTryToRenewToken(ex, protocolInfo, isFirstTry))
                    {
                        this.Invoke(new RunConvertOperationAction(context, conversionServerUrl, protocolInfo, false, enableNonblockingMode), authenticator);
                        return;
                    }
                    // Any other failure goes to the same result processor, wrapped in a
                    // ConversionResult.
                    HandleConversionResult(context, new ConversionResult(ex));
                    return;
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers failures from the result processor or from starting the
                // retry, and these are only logged.
                _logger.UnhandledException(ex, "Convert exception");
            }
        }

        private void HandleConversionResult(ConversionOperationContext context, ConversionResult result)
        {
            _handleConversionResultProcessor.Process(context.Url, context.Database, context.UserName, context.UserPassword, result, context.ItemData);
        }

        /// <summary>
        /// Chooses by protocol: for WebService, a MessageSecurityException whose message contains
        /// Bearer error="invalid_token"; for Rest, a ProtocolException whose message contains the
        /// protocol's unauthorized status code as text, so a code of 401 matches a message
        /// containing "401".
        /// </summary>
        private bool ShouldTryToRenewToken(Exception ex, ProtocolInfo protocolInfo, bool isFirstTry)
        {
            if(!isFirstTry)
            {
                _logger.LogDebug(ex, "Exception during conversion process, do not try to renew access token as this is not 1st request failed due to 401/498 errors.");

                return false;
            }

            _logger.LogDebug(ex, "Exception during conversion process, so making decision if access token should be renewed.");

            var protocolNotSupportInvalidTokenException =
                (protocolInfo.ProtocolType == ProtocolType.WebService) &&
                (ex is MessageSecurityException) &&
                ex.Message.Contains(@"Bearer error=""invalid_token""", StringComparison.InvariantCulture);
            var restProtocolWrongTokenProvidedException =
                (protocolInfo.ProtocolType == ProtocolType.Rest) &&
                ex is ProtocolException &&
                ex.Message.Contains(protocolInfo.UnauthorizedStatusCode.ToString(CultureInfo.InvariantCulture), StringComparison.InvariantCulture);
            var result = protocolNotSupportInvalidTokenException || restProtocolWrongTokenProvidedException;

            _logger.LogDebug("Is access token should be renewed: {Decision}.", result);

            return result;
        }

        /// <summary>
        /// Blocking mode waits for the server's file results and logs before and after the send.
        /// </summary>
        private async Task<FileConversionResult[]> SendTaskToConversionServerBlockingModeAsync(ConversionTask task, Uri conversionServerUrl, HttpRequestMessageProperty httpRequestMessageProperty)
        {
            _logger.LogInformation("Task(ID:{TaskID} processing started", task.ID);
            var result = await _conversionServerSender.SendAsync(task, conversionServerUrl, httpRequestMessageProperty);
            _logger.LogInformation("Task(ID:{TaskID} processing finished", task.ID);

            return result;
        }

        private async Task SendTaskToConversionServerNonblockingModeAsync(ConversionTask task, Uri conversionServerUrl, HttpRequestMessageProperty httpRequestMessageProperty)
        {
            _logger.LogInformation("Task(ID:{TaskID} processing started with nonblocking mode", task.ID);
            await _conversionServerSender.SendAsync(task, conversionServerUrl, httpRequestMessageProperty);
            _logger.LogInformation("Task(ID:{TaskID} queued", task.ID);
        }

        /// <summary>
        /// The credentials come from the request parameters, not from the operation context's user
        /// name and password.
        /// </summary>
        private static ConversionTaskHandleContext GetHandleConversionResultContext(ConversionOperationContext context, bool enableNonblockingMode)
        {
            return new ConversionTaskHandleContext(new ConversionTaskHandleCredentials(context.RequestParameters.UserName, context.RequestParameters.DbName),
                    enableNonblockingMode);
        }
    }
}
