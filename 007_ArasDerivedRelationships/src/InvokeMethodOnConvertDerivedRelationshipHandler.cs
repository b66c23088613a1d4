/*
 * Runs the OnConvert step of a derived relationship conversion task by calling, through the
 * server's own loopback URL, the method named in the task's OnConvert handler on the task's item.
 * Invoke builds an impersonating HTTP connection for the logged-on user, starts the call on a
 * background task and returns at once. The background work logs in, applies the item with the
 * method as its action, reports the outcome on a conversion task, then logs out and disposes of
 * the connection.
 */
using System.Linq;
using System.Xml;
using Aras.ConversionFramework.Models;
using Aras.ConversionFramework.Models.DAL;
using Aras.IOM;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.IOM.ServerExtensions.ServerConnection;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;

namespace Aras.DerivedRelationships;

internal sealed class InvokeMethodOnConvertDerivedRelationshipHandler : IActionHandler<InvokeMethodOnConvertDerivedRelationship>
{
    private readonly IDatabase _database;
    private readonly IInnovatorContext _context;
    private readonly ILogonUserInfo _logonUserInfo;
    private readonly IDiscoveryDocumentProvider _discoveryDocumentProvider;
    private readonly ITokenProviderFactory _tokenProviderFactory;
    private readonly IServerEnvironment _serverEnvironment;
    private readonly ILogger _logger;

    public InvokeMethodOnConvertDerivedRelationshipHandler(
        IDatabase database,
        IInnovatorContext context,
        ILogonUserInfo logonUserInfo,
        IServerEnvironment serverEnvironment,
        ILogger<InvokeMethodOnConvertDerivedRelationshipHandler> logger,
        IDiscoveryDocumentProvider discoveryDocumentProvider,
        ITokenProviderFactory tokenProviderFactory)
    {
        _database = database;
        _context = context;
        _logonUserInfo = logonUserInfo;
        _discoveryDocumentProvider = discoveryDocumentProvider;
        _tokenProviderFactory = tokenProviderFactory;
        _serverEnvironment = serverEnvironment;
        _logger = logger;
    }

    public void Invoke(InvokeMethodOnConvertDerivedRelationship action)
    {
        // Single throws unless the task has exactly one OnConvert handler; that handler's UserData
        // is the method name used as the action below.
        var conversionTaskEventHandler = action.Ctask.ConversionTaskEventHandlers.Single(handler
            => handler.EventType == ConversionTaskEventType.OnConvert);
        var converterMethod = conversionTaskEventHandler.UserData;

        var innovatorServerUrl = this._serverEnvironment.LoopbackUrl.ToString();

        var connection = this.GetHttpServerConnection(innovatorServerUrl, this._database.Id, this._logonUserInfo.ArasUser, this._context.TokenValidationInfo?.Token);
        // The rule timeout is in minutes; for example 5 becomes 5 * 60 * 1000 = 300000
        // milliseconds.
        connection.Timeout = action.Ctask.Rule.Timeout * 60 * 1000;
        var innovator = new Innovator(connection);

        Task.Factory.StartNew(
            () =>
            {
                ConversionResult conversionResult = null;
                var ctask = new ConversionTask();

                try
                {
                    // Login sits inside the try, so a failed login is reported as a failed
                    // conversion result instead of escaping the task.
                    connection.Login();

                    var input = innovator.newItem();
                    // Copies the task's item node into this document as the only child of an AML
                    // root and makes it the item's node, so setAction changes the copy that is
                    // sent.
                    var innerWrapper = input.dom.CreateElement("AML");
                    var itemNode = (XmlElement)input.dom.ImportNode(((ItemContext)action.Ctask).Item.node, true);
                    innerWrapper.AppendChild(itemNode);
                    input.dom.RemoveAll();
                    input.dom.AppendChild(innerWrapper);
                    input.node = itemNode;
                    input.setAction(converterMethod);

                    var itemResult = innovator.applyAML(input.dom.OuterXml);

                    ((ItemContext)ctask).Item = input;
                    ConversionTaskUserDataUpdater.UpdateConversionTaskUserData(itemResult, ctask);
                    conversionResult = CreateConversionResult(itemResult);
                }
                catch (Exception ex)
                {
                    conversionResult = new ConversionResult(ex);
                }
                finally
                {
                    // Runs on success and on failure, so OnConvertCompleted always gets a result,
                    // an exception result if anything above threw.
                    ctask.OnConvertCompleted(conversionResult);
                    connection.Logout();
                    connection.Dispose();
                }
            },
            true,
            this._logger,
            TaskCreationOptions.None);
    }

    private HttpServerConnection GetHttpServerConnection(string innovatorServerUrl, string database, string userName, string initialToken)
    {
        var discoveryDocument = this._discoveryDocumentProvider.GetDiscoveryDocument();

        // The provider gets tokens that impersonate userName on the given database from the
        // discovery document's token endpoint; initialToken, which may be null, is passed on as
        // the starting token.
        var userTokenProvider = this._tokenProviderFactory.CreateImpersonateTokenProvider(discoveryDocument.TokenEndpoint, userName, database);
        return new InternalHttpServerConnection(
            innovatorServerUrl,
            database,
            userTokenProvider,
            discoveryDocument.ProtocolType,
            null,
            "UTC",
            initialToken);
    }

    /// <summary>
    /// A successful call yields a result with no converted files; an error item becomes an
    /// exception built from its response document.
    /// </summary>
    private static ConversionResult CreateConversionResult(Item itemResult)
    {
        return !itemResult.isError()
            ? new ConversionResult(
                new List<ConversionFramework.Converter.FileConversionResult>())
            : new ConversionResult(new InnovatorServerException(itemResult.dom));
    }
}
