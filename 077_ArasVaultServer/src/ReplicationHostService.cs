/*
 * Runs queued vault replications in the background. ReplicationHostService reads work items from
 * the shared ReplicationChannel and starts each one on its own task. There, ExecuteReplication
 * builds a DI scope and an impersonating authenticated sender for that item, then hands off to
 * ReplicationTaskManager. The manager downloads the file from the source vault, deletes the source
 * copy when the replication type is Move, then reports Completed or Failed for the transaction to
 * the Innovator server and logs the session off. Processing errors become the Failed report, while
 * errors during reporting propagate and are only logged by the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Aras.IOM.ServerExtensions;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.Vault.Server.Utils;
using Microsoft.Extensions.Caching.Memory;
using System.Xml;

namespace Aras.Vault.Server;

internal class ReplicationHostService(IServiceProvider serviceProvider, ReplicationChannel replicationChannel, ILogger<ReplicationHostService> logger) : BackgroundService
{
    private static readonly ActivitySource ActivitySource = new(SourceName);
    private const string SourceName = "Aras.Vault.Server.BackgroundService";

    private readonly IServiceProvider _serviceProvider = serviceProvider;
    private readonly ReplicationChannel _replicationChannel = replicationChannel;
    private readonly ILogger<ReplicationHostService> _logger = logger;

    /// <summary>
    /// Loops until ReadAsync throws: cancellation of stoppingToken gives
    /// OperationCanceledException, and a completed, drained channel gives ChannelClosedException,
    /// both logged as a normal stop.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Replication Service starting...");
        try
        {
            var reader = _replicationChannel.Reader;
            while (true)
            {
                var replication = await reader.ReadAsync(stoppingToken);

                // StartActivity returns null when no listener subscribes to SourceName; the using
                // disposes the activity at the end of this loop iteration, not when the
                // replication task finishes.
                using var activity = ActivitySource.StartActivity("Replication.Execute", ActivityKind.Consumer);

                // The task is not awaited, so the loop goes straight back to reading and several
                // replications can run at once; each task logs its own success or failure with
                // elapsed time, so one failing item does not stop the service.
                Task.Run(async () =>
                {
                    _logger.LogInformation("Start replication.");
                    var stopwatch = Stopwatch.StartNew();
                    try
                    {
                        await ExecuteReplication(replication);
                        _logger.LogInformation("Replication complete, execution time {Elapsed}.", stopwatch.Elapsed);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "Replication failed, execution time {Elapsed}.", stopwatch.Elapsed);
                    }

                }, stoppingToken);
            }
        }
        catch (Exception e) when (e is ChannelClosedException or OperationCanceledException)
        {
            _logger.LogInformation(e, "Replication Service stopped.");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Replication Service crashed.");
        }
    }

    /// <summary>
    /// Each work item gets its own DI scope, so scoped services such as the HTTP and vault request
    /// services are created and disposed per replication.
    /// </summary>
    public virtual async Task ExecuteReplication(ReplicationWorkItem replication)
    {
        using var scope = _serviceProvider.CreateScope();
        var scopedServices = scope.ServiceProvider;

        var tokenProviderFactory = scopedServices.GetService<ITokenProviderFactory>();
        var cache = scopedServices.GetService<IMemoryCache>();
        var authenticatorFactory = new AuthenticatorFactory(
            new Aras.IOM.ServerExtensions.Authentication.CacheableDiscoveryDocumentProvider(replication.InnovatorServerUrl.ToString()),
            tokenProviderFactory,
            cache
        );

        // Impersonates the work item's user on its database; a missing token passes null as the
        // token argument.
        var authenticator = authenticatorFactory.CreateImpersonateAuthenticator(replication.UserName, replication.Database, replication.Token?.Token);
        var requestSender = new AuthenticatedRequestSender(authenticator);

        var httpRequestService = scopedServices.GetService<IHttpRequestService>();
        // Disposes the scoped HTTP request service once the whole transaction, including the
        // Innovator callback and logoff, has finished.
        using (httpRequestService)
        {
            var vaultRequestService = scopedServices.GetService<IVaultRequestService>();
            var vaultFactory = scopedServices.GetService<IVaultFactory>();
            var replicationTaskManager = new ReplicationTaskManager(vaultRequestService, vaultFactory,
                httpRequestService, requestSender, replication.InnovatorServerUrl, _logger);
            await replicationTaskManager.ExecuteReplicationTxn(replication.InDom, replication.Database, replication.PropagationHeaders);
        }
    }
}

internal class ReplicationTaskManager
{
    private readonly IVaultRequestService _vaultRequestService;
    private readonly IVaultFactory _vaultFactory;
    private readonly IHttpRequestService _httpRequestService;
    private readonly IRequestSender _requestSender;
    private readonly Uri _innovatorServerUrl;
    private readonly ILogger _logger;

    internal ReplicationTaskManager(IVaultRequestService vaultRequestService,
        IVaultFactory vaultFactory,
        IHttpRequestService httpRequestService,
        IRequestSender requestSender,
        Uri innovatorServerUrl,
        ILogger logger)
    {
        _vaultRequestService = vaultRequestService;
        _vaultFactory = vaultFactory;
        _httpRequestService = httpRequestService;
        _requestSender = requestSender;
        this._innovatorServerUrl = innovatorServerUrl;
        this._logger = logger;
    }

    /// <summary>
    /// A processing failure is caught and turned into a fault document, so the result is always
    /// reported back to Innovator; only failures in VaultResponseCallback escape to the caller.
    /// </summary>
    internal async Task ExecuteReplicationTxn(XmlDocument inDom, string databaseName,
        IReadOnlyList<KeyValuePair<string, string>> innovatorHeaders)
    {
        Trace.Write("Execute replication txn: " + inDom.OuterXml);
        XmlDocument responseDoc = new XmlDocument();
        try
        {
            await ProcessExecuteReplicationTxnRequest(inDom, databaseName);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "ReplicationTxn request Failed");
            responseDoc = XmlUtils.MakeFault(e.Message, true);
        }
        await VaultResponseCallback(inDom, responseDoc, innovatorHeaders);
    }

    private async Task ProcessExecuteReplicationTxnRequest(XmlDocument inDom, string databaseName)
    {
        // Expects a root Item with an id attribute and filename, from_vault and replication_type
        // children; a missing root or child throws NullReferenceException, which
        // ExecuteReplicationTxn reports as Failed.
        var item = (XmlElement)inDom.SelectSingleNode("Item");
        var fileId = item.GetAttribute("id");
        var fileName = item.SelectSingleNode("filename")!.InnerText;
        var fromVaultUrl = item.SelectSingleNode("from_vault")!.InnerText;
        var replicationType = item.SelectSingleNode("replication_type")!.InnerText;

        // Only the file name is URL-encoded; for from_vault "V", database "D", id "F1" and name "a
        // b.txt" the URL is "V?dbName=D&fileId=F1&fileName=a+b.txt".
        string getFileUrl = string.Format(
            System.Globalization.CultureInfo.InvariantCulture,
            "{0}?dbName={1}&fileId={2}&fileName={3}",
            fromVaultUrl,
            databaseName,
            fileId,
            System.Web.HttpUtility.UrlEncode(fileName));
        var vaultUrl = new Uri(getFileUrl);
        var vaultFile = _vaultFactory.NewFile(new VaultFileOptions
            {
                DbName = databaseName,
                FileId = fileId,
                FileName = fileName
            });
        // The download request carries a SOAPAction header but no VREPLICATION flag.
        await _vaultRequestService.DownloadFile(_requestSender, vaultUrl, vaultFile, GetRequestHeaders("GetReplicatedFile", false));

        // The comparison is ordinal and case-sensitive, so any other value, including "move",
        // leaves the source file in place.
        if (string.Equals(replicationType, "Move", StringComparison.Ordinal))
        {
            // The source file is deleted in two steps, PrepareDeleteFile then ConfirmDeleteFile; a
            // fault on the first throws before the second is sent.
            string[] actions = ["PrepareDeleteFile", "ConfirmDeleteFile"];
            vaultUrl = new Uri(fromVaultUrl);
            foreach (var action in actions)
            {
                // Wraps an element named after the action in a SOAP envelope, for example
                // <PrepareDeleteFile><Item type='File' action='PrepareDeleteFile' id='F1'
                // /></PrepareDeleteFile>, with the id XML-escaped.
                var request = string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "{0}<{1}><Item type='File' action='{1}' id='{2}' /></{1}>{3}", "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body>", action, System.Security.SecurityElement.Escape(fileId), "</SOAP-ENV:Body></SOAP-ENV:Envelope>");

                var result = await _vaultRequestService.SendRequestAsync(_requestSender, vaultUrl, request, GetRequestHeaders(action, true));
                if (XmlUtils.HasFault(result))
                {
                    throw new Exceptions.ReplicationException(XmlUtils.GetFaultString(result));
                }
            }
        }
    }

    private async Task VaultResponseCallback(XmlDocument inDom, XmlDocument result,
        IReadOnlyList<KeyValuePair<string, string>> innovatorHeaders)
    {
        // Needs Item/txn_id in the original request; the id and error text are escaped before
        // going into the AML, while the status is one of two fixed words.
        var txnId = inDom.SelectSingleNode("Item/txn_id")!.InnerText;
        var replicationStatus = "Completed";
        var errorMessage = string.Empty;

        if (XmlUtils.HasFault(result))
        {
            replicationStatus = "Failed";
            errorMessage = @"Failed to download file from the source vault:  " + XmlUtils.GetFaultString(result);
        }

        string aml = string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "<Item type='ReplicationTxn' id='{0}'>" +
            "\t<replication_status>{1}</replication_status>" +
            "\t<error_msg>{2}</error_msg>" +
            "</Item>",
            System.Security.SecurityElement.Escape(txnId),
            replicationStatus,
            System.Security.SecurityElement.Escape(errorMessage));

        var innovatorResponse = await SendRequestToInnovatorServer(aml, "ReplicationExecutionResult", innovatorHeaders);
        // A fault from Innovator throws before logoff, so the session is closed only after a
        // successful report.
        if (XmlUtils.HasFault(innovatorResponse))
        {
            var error = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "Failed to send request to Innovator - '{0}'. Error: {1}", aml, innovatorResponse.OuterXml);
            throw new Exceptions.ReplicationException(error);
        }
        await CloseInnovatorSessionAsync(_requestSender, innovatorHeaders);
    }

    private async Task<XmlDocument> SendRequestToInnovatorServer(string inXml, string soapAction, IReadOnlyList<KeyValuePair<string, string>> innovatorHeaders)
    {
        WriteTrace("Enter", $"{nameof(SendRequestToInnovatorServer)}: {_innovatorServerUrl}; {soapAction}; {inXml}");
        XmlDocument response;
        try
        {
            // Copies the caller's headers so the per-call SOAPAction is added to a new list and
            // the shared propagation headers stay unchanged.
            var requestHeaders = innovatorHeaders.ToList();
            requestHeaders.Add(KeyValuePair.Create("SOAPAction", soapAction));
            response = await _httpRequestService.SendRequestAsync(_requestSender, _innovatorServerUrl, inXml, requestHeaders);
        }
        catch (Exception ex)
        {
            // Any transport error is wrapped with the method name, so the caller sees a single
            // exception type.
            throw new Exceptions.SoapFaultException(nameof(SendRequestToInnovatorServer), ex);
        }

        WriteTrace("Exit", $"{nameof(SendRequestToInnovatorServer)}: {response?.OuterXml}");
        return response;
    }

    private async Task CloseInnovatorSessionAsync(IRequestSender requestSender, IReadOnlyList<KeyValuePair<string, string>> innovatorHeaders)
    {
        WriteTrace("Enter", "CloseInnovatorSession: " + _innovatorServerUrl?.ToString());
        try
        {
            var requestHeaders = innovatorHeaders.ToList();
            requestHeaders.Add(KeyValuePair.Create("SOAPAction", "Logoff"));
            // skip_unlock='1' is sent with the logoff; a failure is logged, then rethrown as a
            // SoapFaultException with the original message.
            var response = await _httpRequestService.SendRequestAsync(requestSender, _innovatorServerUrl, "<logoff skip_unlock='1' />", requestHeaders);
            WriteTrace("Exit", "CloseInnovatorSession: " + response?.OuterXml);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Logoff Failed");
            throw new Exceptions.SoapFaultException("CloseInnovatorSession failed: " + ex.Message);
        }
    }

    /// <summary>
    /// For example, ("ConfirmDeleteFile", true) gives SOAPAction=ConfirmDeleteFile and
    /// VREPLICATION=1, while an empty action with false gives an empty list.
    /// </summary>
    private static IEnumerable<KeyValuePair<string, string>> GetRequestHeaders(string soapAction, bool replicationFlag = false)
    {
        var headers = new List<KeyValuePair<string, string>>();
        if (!string.IsNullOrEmpty(soapAction))
        {
            headers.Add(KeyValuePair.Create("SOAPAction", soapAction));
        }
        if (replicationFlag)
        {
            headers.Add(KeyValuePair.Create("VREPLICATION", "1"));
        }
        return headers;
    }

    private void WriteTrace(string category, string message)
    {
        // Category and message are joined with one space and passed through SanitizeString before
        // they are logged at Information level.
        _logger.LogInformation(Aras.Veracode.VeracodeHelper.SanitizeString(category + " " + message));
    }
}
