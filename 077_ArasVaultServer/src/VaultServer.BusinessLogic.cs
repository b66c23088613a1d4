/*
 * Handles one vault HTTP request. VaultServerMain sends the SOAP action to a controller chosen by
 * HTTP method, and turns any exception into a SOAP fault response. Requests to the server at
 * InnovatorServerUrl go through a lazily built OAuth impersonating sender, so DatabaseName,
 * _userName and the token must already be set by the init behaviour. Upload transactions flow
 * through the helpers in order: BeginTransaction or RestoreTransaction, then GetTransactionFiles,
 * then VaultApplyAml, then MoveFilesToPermanentContainer and RenameFilesAfterApplyAml, then
 * CommitTransaction. Rollback paths delete the staged files instead. InDom, OutDom and Transaction
 * are the state these steps share.
 */
using System;
using Aras.IOM;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Security;
using System.Threading.Tasks;
using Aras.IOM.ServerExtensions.Authentication;
using Veracode.Attributes;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Memory;
using Aras.IOM.ServerExtensions;
using Aras.Vault.Server.Exceptions;
using Aras.Vault.Server.HttpMethodController;
using Aras.Vault.Server.Interface;
using Aras.Vault.Server.Utils;
using Aras.Vault.Server.Transaction;
using HttpServleResponse = Microsoft.AspNetCore.Http.HttpResponse;
using Aras.Veracode;
using Aras.Vault.Server;
using OAuthClientConfiguration = Aras.OAuth.Configuration.ClientConfiguration;
using System.Linq;
using System.Net;

namespace Aras.Vault.Server
{
    /// <summary>
    /// This is a helper class for dealing with the Vault onthe server side
    /// </summary>
    internal class VaultServer
    {
        /// <summary>
        /// Response header written by both SendErrorAndStop overloads in place of a status code
        /// when the fault carries status 0.
        /// </summary>
        private const string XVaultDownloadError = "X-VAULT-DOWNLOAD-ERROR";
        /// <summary>
        /// OutDom is reset to this marker on error. The session is closed only when OutDom was not
        /// already the marker, so a second error on the same request does not close it again.
        /// </summary>
        private const string EmptyXml = "<empty />";
        /// <summary>
        /// XPath predicate that accepts either the SOAP envelope namespace or no namespace.
        /// Envelope, Body and Fault are then found whether or not the incoming fault document is
        /// namespaced.
        /// </summary>
        private const string SoapNamespaceCondition = "(namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')";
        /// <summary>
        /// Static, so the map is shared by every instance and request in the process. It holds the
        /// ids of files being moved into the permanent container, which stops two transactions from
        /// moving the same id at the same time.
        /// </summary>
        private static readonly ConcurrentDictionary<string, IVaultFile> _filesInProcessing = new ConcurrentDictionary<string, IVaultFile>();

        /// <summary>
        /// Request AML. The default dispatch branch loads it from the body, and GetTransactionFiles
        /// edits it in place before it is forwarded.
        /// </summary>
        internal XmlDocument InDom;
        internal Uri InnovatorServerUrl;
        /// <summary>
        /// Holds the fault document most recently written by either SendErrorAndStop overload.
        /// </summary>
        internal XmlDocument LastXMLErrorResponse;
        internal readonly VaultServerOptions VaultServerOptions;
        internal readonly IHttpRequest Request;
        internal readonly HttpServleResponse HttpResponse;
        internal string DatabaseName;
        /// <summary>
        /// Chooses the branch in VaultServerMainImplementation and also names the response element
        /// built by MakeResponseMessage.
        /// </summary>
        internal string SoapAction { get; set; }
        private IHttpMethodController _httpMethodController;
        /// <summary>
        /// Set by GetRequestHeaders for any non-empty action other than Logoff.
        /// CloseInnovatorSession sends a logoff only when it is set.
        /// </summary>
        private bool _innovatorSessionStarted = false;
        internal IRetryHelper RetryHelper { get; }

        internal OAuthClientConfiguration OAuthClientConfiguration { get; }

        /// <summary>
        /// Built on first read only when the constructor received null, as the shorter constructor
        /// always passes. InnovatorServerUrl must be set before that first read, because the
        /// discovery provider is created from its string form.
        /// </summary>
        internal IAuthenticatorFactory OAuthAuthenticatorFactory
        {
            get
            {
                if (_oauthAuthenticatorFactory == null)
                {
                    ITokenProviderFactory tokenProviderFactory = new TokenProviderFactory(OAuthClientConfiguration);
                    _oauthAuthenticatorFactory = new AuthenticatorFactory(
                        new CacheableDiscoveryDocumentProvider(InnovatorServerUrl.ToString()),
                        tokenProviderFactory,
                        _cache);
                }
                return _oauthAuthenticatorFactory;
            }
        }

        /// <summary>
        /// Per-instance cache of the parsed Located template, filled by the first
        /// CreateLocatedRelationship call.
        /// </summary>
        private XmlDocument _systemCreateLocatedRelationship = null;
        internal Transaction.VaultTransaction Transaction;

        internal string _userName;
        internal OAuth.Model.TokenValidationInfo _tokenValidationInfo;

        private IAuthenticatorFactory _oauthAuthenticatorFactory;
        private IRequestSender _requestSender;
        /// <summary>
        /// Built on first access from the _userName, DatabaseName and token values at that moment.
        /// Changing those fields afterwards does not affect the sender already created, so they
        /// must be set before the first call to the server.
        /// </summary>
        internal IRequestSender RequestSender
        {
            get
            {
                if (_requestSender == null)
                {
                    var authenticator = OAuthAuthenticatorFactory.CreateImpersonateAuthenticator(_userName, DatabaseName, _tokenValidationInfo?.Token);
                    _requestSender = new AuthenticatedRequestSender(authenticator);
                }
                return _requestSender;
            }
        }

        internal XmlDocument OutDom { get; }

        private readonly IFileTypeResolverFactory _fileTypeResolverFactory;
        private readonly IVaultTransactionsStorage _vaultTransactionsStorage;
        private readonly ILogger _logger;
        private readonly IMemoryCache _cache;
        private readonly IHttpRequestService _httpRequestService;
        private readonly IHttpMethodControllerInitVariablesBehaviorFactory _httpMethodControllerInitVariableBehaviorFactory;
        private readonly IVaultFactory _vaultFactory;
        private readonly IVaultServerEventManager _vaultServerEventManager;
        private readonly HttpMethodControllerFactory _methodControllerFactory;

        /// <summary>
        /// A null request or response throws ArgumentException. Every other dependency is stored as
        /// given, and a null requestSender or oauthAuthenticatorFactory leads to lazy creation in
        /// the matching property.
        /// </summary>
        internal VaultServer(
            IHttpRequest request,
            HttpServleResponse response,
            VaultServerOptions httpVaultServerOptionsState,
            IHttpMethodControllerInitVariablesBehaviorFactory httpMethodControllerInitVariableBehaviorFactory,
            IRequestSender requestSender,
            IAuthenticatorFactory oauthAuthenticatorFactory,
            IFileTypeResolverFactory fileTypeResolverFactory,
            IVaultTransactionsStorage vaultTransactionsStorage,
            OAuthClientConfiguration oauthClientConfiguration,
            ILogger<VaultServer> logger,
            IMemoryCache cache,
            IVaultFactory vaultFactory,
            IHttpRequestService httpRequestService,
            HttpMethodControllerFactory methodControllerFactory,
            IVaultServerEventManager vaultServerEventManager,
            IRetryHelper retryHelper)
        {
            VaultServerOptions = httpVaultServerOptionsState;
            Request = request ?? throw new ArgumentException("request cannot be null");
            HttpResponse = response ?? throw new ArgumentException("response cannot be null");
            _httpMethodControllerInitVariableBehaviorFactory = httpMethodControllerInitVariableBehaviorFactory;
            InDom = new XmlDocument();
            OutDom = new XmlDocument();
            _requestSender = requestSender;
            _oauthAuthenticatorFactory = oauthAuthenticatorFactory;
            _fileTypeResolverFactory = fileTypeResolverFactory;
            _vaultTransactionsStorage = vaultTransactionsStorage;
            OAuthClientConfiguration = oauthClientConfiguration;
            _logger = logger;
            _cache = cache;
            _httpRequestService = httpRequestService;
            _vaultFactory = vaultFactory;
            _vaultServerEventManager = vaultServerEventManager;
            _methodControllerFactory = methodControllerFactory;
            RetryHelper = retryHelper;
        }

        /// <summary>
        /// Passes null for both the request sender and the authenticator factory, so both are later
        /// built from this instance's state. It also supplies a default FileTypeResolverFactory.
        /// </summary>
        internal VaultServer(
            IHttpRequest request,
            HttpServleResponse response,
            VaultServerOptions applicationState,
            IHttpMethodControllerInitVariablesBehaviorFactory httpMethodControllerInitVariableBehaviorFactory,
            IVaultTransactionsStorage storage,
            OAuthClientConfiguration oauthClientConfiguration,
            ILogger<VaultServer> logger,
            IMemoryCache cache,
            IVaultFactory vaultFactory,
            IHttpRequestService httpRequestService,
            HttpMethodControllerFactory methodControllerFactory,
            IVaultServerEventManager vaultServerEventManager,
            IRetryHelper retryHelper)
            : this(
                request,
                response,
                applicationState,
                httpMethodControllerInitVariableBehaviorFactory,
                null,
                null,
                new FileTypeResolverFactory(),
                storage,
                oauthClientConfiguration,
                logger,
                cache,
                vaultFactory,
                httpRequestService,
                methodControllerFactory,
                vaultServerEventManager,
                retryHelper)
        {
        }

        /// <summary>
        /// Only checks, with an ordinal case-sensitive comparison, that _userName is exactly vadmin
        /// when mustBeVAdmin is true. Otherwise it passes. The fault has no status, so the caller
        /// reports it with the error header rather than a status code.
        /// </summary>
        private void AuthenticateUser(bool mustBeVAdmin)
        {
            WriteTrace("Enter", "AuthenticateUser");

            if (mustBeVAdmin && !string.Equals(_userName, "vadmin", StringComparison.Ordinal))
            {
                throw new SoapFaultException("Authentication failed");
            }

            WriteTrace("Exit", "AuthenticateUser");
        }

        /// <summary>
        /// Always throws, with status 404, for example with the message "fileID is not specified.".
        /// </summary>
        internal static void SendErrorAndStopMissing(string missingThing)
        {
            throw new SoapFaultException(missingThing + " is not specified.", HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Returns true for strings unusable as a single path component: null or empty, ".", "..",
        /// anything containing a slash or backslash, and a colon at index 1 or later. For example,
        /// "a.txt" gives false, "..\x" gives true and "C:" gives true.
        /// </summary>
        private static bool Nastynamep(string str)
        {
            if (string.CompareOrdinal(str ?? string.Empty, string.Empty) == 0)
            {
                return true;
            }

            if (string.CompareOrdinal(str, ".") == 0)
            {
                return true;
            }

            if (string.CompareOrdinal(str, "..") == 0)
            {
                return true;
            }

            if (str.IndexOf('\\', StringComparison.Ordinal) >= 0)
            {
                return true;
            }

            if (str.IndexOf('/', StringComparison.Ordinal) >= 0)
            {
                return true;
            }

            return str.IndexOf(':', StringComparison.Ordinal) > 0;
        }

        /// <summary>
        /// Returns the input unchanged when it passes Nastynamep. Otherwise it throws a fault
        /// naming the parameter. The default httpStatus of 0 leads to the error header instead of a
        /// status code.
        /// </summary>
        [FilePathCleanser(null)]
        internal static string CheckFilePathComponent(string name, string str, HttpStatusCode httpStatus = default)
        {
            if (Nastynamep(str))
            {
                throw new SoapFaultException("Illegal characters in " + name, httpStatus);
            }

            return str;
        }

        /// <summary>
        /// Returns a Located item that points to the Vault named
        /// VaultServerOptions.VaultServerName. It throws if that name is null on the first call.
        /// </summary>
        private XmlElement CreateLocatedRelationship()
        {
            XmlElement locatedItem;
            if (_systemCreateLocatedRelationship == null)
            {
                if (VaultServerOptions.VaultServerName == null)
                {
                    throw new SoapFaultException("CreateLocatedRelationship: Template for Located is absent");
                }

                var locatedTemplate = "<Item type='Located'>" +
                    "  <related_id>" +
                    "    <Item type='Vault' select='id' levels='0' action='get'>" +
                    "      <name>" + VaultServerOptions.VaultServerName + "</name>" +
                    "    </Item>" +
                    "  </related_id>" +
                    "</Item>";

                _systemCreateLocatedRelationship = new XmlDocument();
                _systemCreateLocatedRelationship.LoadXml(locatedTemplate);
            }

            // Deep clone, so setting action on the copy leaves the cached template untouched for
            // later calls. The caller imports the copy into InDom.
            locatedItem = (XmlElement)_systemCreateLocatedRelationship.DocumentElement.CloneNode(true);
            locatedItem.SetAttribute("action", "add");

            return locatedItem;
        }

        /// <summary>
        /// The ids are comma-joined and XML-escaped into the idlist attribute. A fault in the
        /// response is rethrown with status 404, and a clean response simply returns.
        /// </summary>
        internal async Task CheckFilesPermissions(string[] filesIds)
        {
            var inXml = string.Format(CultureInfo.InvariantCulture, "<Item type='File' action='VaultServerCheckFilesPermissions' idlist='{0}'/>", SecurityElement.Escape(string.Join(",", filesIds)));
            var permDom = await SendRequestToInnovatorServer(inXml, "ApplyItem");

            if (XmlUtils.HasFault(permDom, false))
            {
                throw new SoapFaultException(permDom, HttpStatusCode.NotFound);
            }
        }

        /// <summary>
        /// Sets Transaction from storage. An unknown id throws with status 404, leaving Transaction
        /// null.
        /// </summary>
        internal void RestoreTransaction(string transactionId)
        {
            Transaction = _vaultTransactionsStorage.ReadTransaction(transactionId);
            if (Transaction == null)
            {
                throw new SoapFaultException($"Transaction {transactionId} was not found.", HttpStatusCode.NotFound);
            }
        }

        /// <summary>
        /// The new transaction is written to storage before its id is returned, so later requests
        /// can reach it through RestoreTransaction.
        /// </summary>
        internal string BeginTransaction(string[] fileIds, bool isImplicit = false)
        {
            var transactionId = VaultTransaction.NewTransactionId();
            Transaction = new VaultTransaction(transactionId, DatabaseName, fileIds, isImplicit);
            _vaultTransactionsStorage.WriteTransaction(Transaction);

            return transactionId;
        }

        /// <summary>
        /// Recursively deletes LocalPath/DatabaseName/.transactions/transactionId, then deletes the
        /// .transactions folder itself if nothing else remains in it. When the folder is missing,
        /// no files are deleted but the stored record is still removed.
        /// </summary>
        internal void RollbackTransaction(string transactionId)
        {
            WriteTrace(String.Format(CultureInfo.InvariantCulture,
                        "Rollback of transaction {0} was started.", transactionId));

            string transactionPath = VaultServerOptions.LocalPath;
            transactionPath = Path.Combine(transactionPath, DatabaseName, ".transactions", transactionId);
            var transactionDirectory = new DirectoryInfo(transactionPath);

            if (transactionDirectory.Exists)
            {
                transactionDirectory.Delete(true);
                transactionDirectory = transactionDirectory.Parent;

                if (transactionDirectory.GetFiles().Length == 0 &&
                    transactionDirectory.GetDirectories().Length == 0)
                {
                    transactionDirectory.Delete();
                }
            }

            WriteTrace(String.Format(CultureInfo.InvariantCulture,
                        "Rollback of transaction {0} was finished.", transactionId));

            _vaultTransactionsStorage.DeleteTransaction(Transaction.Id);
        }

        /// <summary>
        /// The action ApplyAML maps to VaultApplyAml, and every other value maps to VaultApplyItem.
        /// The response replaces OutDom. With an active Transaction, GetRequestHeaders also
        /// forwards VAULTID.
        /// </summary>
        internal async Task VaultApplyAml(string soapAction)
        {
            var serverAction = string.Equals(soapAction, "ApplyAML", StringComparison.Ordinal) ? "VaultApplyAml" : "VaultApplyItem";
            await SendRequestToInnovatorServer(InDom,
                                  serverAction,
                                  OutDom);
        }

        /// <summary>
        /// Acts only for the create and add actions. It adds a Located relationship unless one
        /// already exists, creating the Relationships container when it is missing. The node is
        /// imported because the template belongs to another document.
        /// </summary>
        private void AddLocatedRelationshipIfRequired(XmlNode fileNode, string fileAction)
        {
            if (string.Equals(fileAction, "create", StringComparison.Ordinal) ||
                string.Equals(fileAction, "add", StringComparison.Ordinal))
            {
                XmlNode locatedRelationship = fileNode.SelectSingleNode("Relationships/Item[@type='Located']");
                if (locatedRelationship == null)
                {
                    var relationships = (XmlElement)fileNode.SelectSingleNode("Relationships");
                    if (relationships == null)
                    {
                        relationships = InDom.CreateElement("Relationships");
                        fileNode.AppendChild(relationships);
                    }
                    relationships.AppendChild(InDom.ImportNode(CreateLocatedRelationship(), true));
                }
            }
        }

        /// <summary>
        /// Walks every File item with an id in InDom. An empty action becomes skip. Create and add
        /// validate the id, open the file in the transaction container, ensure a Located
        /// relationship, set mimetype and file_type and check integrity properties. copyAsNew is
        /// left as is, and any other action throws. Only the create and add files are returned.
        /// </summary>
        internal virtual async Task<IReadOnlyCollection<IVaultFile>> GetTransactionFiles(string transactionId)
        {
            var transactionFiles = new List<IVaultFile>();

            var inFileInfoList = InDom.SelectNodes("//Item[@type='File' and @id]");
            var transactionFileStates = _vaultTransactionsStorage.ReadAllTransactionFileUploadStates(transactionId);

            foreach (XmlElement inFileInfo in inFileInfoList)
            {
                var fileId = inFileInfo.GetAttribute("id");
                var action = inFileInfo.GetAttribute("action");

                switch (action)
                {
                    case "":
                        inFileInfo.SetAttribute("action", "skip");
                        break;

                    case "create":
                    case "add":
                        CheckFilePathComponent("fileID", fileId);
                        // With no upload state for the id, transactionFileState stays null.
                        // FileName is then null and SetIntegrityFileProperties returns without
                        // checking.
                        transactionFileStates.TryGetValue(fileId, out var transactionFileState);

                        var vaultFileOptions = new VaultFileOptions
                        {
                            DbName = DatabaseName,
                            FileId = fileId,
                            FileName = transactionFileState?.FileName,
                            TransactionId = transactionId
                        };
                        var file = _vaultFactory.GetFile(vaultFileOptions, VaultFileContainer.Transaction);
                        AddLocatedRelationshipIfRequired(inFileInfo, action);
                        transactionFiles.Add(file);

                        var inFileType = XmlUtils.GetItemProperty(inFileInfo, "file_type");
                        var inFilename = XmlUtils.GetItemProperty(inFileInfo, "filename");
                        // A filename property sent by the client takes precedence over the stored
                        // file's name for type resolution.
                        var fileName = string.IsNullOrEmpty(inFilename) ? file.Name : inFilename;
                        var contentTypeInfo = await GetContType(fileName, inFileType, file);

                        XmlUtils.SetItemProperty(InDom, inFileInfo, "mimetype", contentTypeInfo.MimeType);
                        // An empty resolved type id removes file_type instead of sending an empty
                        // value.
                        if (string.IsNullOrEmpty(contentTypeInfo.FileTypeId))
                        {
                            XmlUtils.RemoveItemProperty(inFileInfo, "file_type");
                        }
                        else
                        {
                            XmlUtils.SetItemProperty(InDom, inFileInfo, "file_type", contentTypeInfo.FileTypeId);
                        }

                        SetIntegrityFileProperties(inFileInfo, transactionFileState);
                        break;

                    case "copyAsNew":
                        break;

                    default:
                        throw new SoapFaultException(
                            "ProcessApplyItem: Vault Server currently does not support \"" +
                            action +
                            "\" action of Files");
                }
            }

            return transactionFiles;
        }

        /// <summary>
        /// A null transactionFiles sends the OnDemand event, used on the download path. Otherwise
        /// the OnChange event is sent with the saved ids. An event failure throws before the stored
        /// transaction is deleted, so the record remains.
        /// </summary>
        internal void CommitTransaction(string transactionId, IReadOnlyCollection<IVaultFile> transactionFiles = null)
        {
            WriteTrace(String.Format(CultureInfo.InvariantCulture,
                        "Commit of transaction {0} was started.", transactionId));

            if (transactionFiles == null)
            {
                SendOnDemandEvent();
            }
            else
            {
                SendOnChangeEvent(transactionFiles.Select(vf => vf.Id).ToList().AsReadOnly());
            }

            _vaultTransactionsStorage.DeleteTransaction(transactionId);

            WriteTrace(String.Format(CultureInfo.InvariantCulture,
                        "Commit of transaction {0} was finished.", transactionId));
        }

        /// <summary>
        /// For each file, the method claims the id in the static map, refuses an id already in the
        /// permanent container, moves the file and releases the claim in finally. Any failure is
        /// logged and rethrown at once as a fault, so later files are not moved and files moved
        /// earlier stay moved.
        /// </summary>
        internal async Task MoveFilesToPermanentContainer(IEnumerable<IVaultFile> transactionFiles)
        {
            foreach (var file in transactionFiles)
            {
                var fileId = file.Id;
                try
                {
                    // TryAdd fails when another request currently holds the same id, and that
                    // failure is turned into an error for this file.
                    if (!_filesInProcessing.TryAdd(fileId, file))
                    {
                        throw new InvalidOperationException($"File with id {fileId} is already in processing by another transaction.");
                    }

                    try
                    {
                        if (_vaultFactory.TryGetFile(new VaultFileOptions { DbName = DatabaseName, FileId = fileId }, VaultFileContainer.Permanent, out _))
                        {
                            throw new InvalidOperationException($"File with id {fileId} already exists.");
                        }
                        await file.MoveToAsync(VaultFileContainer.Permanent);
                    }
                    finally
                    {
                        _filesInProcessing.TryRemove(fileId, out _);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to move file with id {FileId} from transactions to permanent container", fileId);
                    ThrowIfFileFailures(new List<Exception>(1) { ex }, "saving file(s)");
                }
            }
        }

        /// <summary>
        /// Maps the File items in OutDom by id; duplicate ids make ToDictionary throw. A stored
        /// file is renamed when the filename returned by the server differs under an ordinal
        /// comparison. A missing node or empty name leaves the file as is, and the first rename
        /// failure throws.
        /// </summary>
        internal async Task RenameFilesAfterApplyAml(IEnumerable<IVaultFile> transactionFiles)
        {
            var fileNodes = OutDom.SelectNodes("//Message/Item[@type='File' and @id]")
                .Cast<XmlElement>()
                .ToDictionary(node => node.GetAttribute("id"), node => node);

            foreach (var file in transactionFiles)
            {
                fileNodes.TryGetValue(file.Id, out var fileNode);
                var fileName = fileNode?.SelectSingleNode("filename")?.InnerText;

                if (!string.IsNullOrEmpty(fileName) && !string.Equals(file.Name, fileName, StringComparison.Ordinal))
                {
                    try
                    {
                        await file.RenameAsync(fileName);
                    }
                    catch (Exception ex)
                    {
                        ThrowIfFileFailures(new List<Exception> { ex }, "renaming file(s) after saving");
                    }
                }
            }
        }

        /// <summary>
        /// Deletes each file as a best effort. Errors, including a file that fails the cast to
        /// IStoredFile inside the try, are traced and not rethrown. Afterwards the stored record of
        /// the current Transaction is removed.
        /// </summary>
        internal async Task RollbackImplicitTransaction(IEnumerable<IVaultFile> transactionFiles)
        {
            foreach (var file in transactionFiles)
            {
                try
                {
                    await ((Plugins.Abstractions.IStoredFile)file).DeleteAsync();
                }
                catch (Exception ex)
                {
                    WriteTrace(string.Format(CultureInfo.InvariantCulture,
                        "Exception occurred during rolling back transaction {0}. Message: {1}",
                        Transaction.Id,
                        ex.Message));
                }
            }

            _vaultTransactionsStorage.DeleteTransaction(Transaction.Id);
        }

        /// <summary>
        /// Throws whenever the list is non-empty: one error is wrapped directly and several are
        /// wrapped in an AggregateException. It returns false only for an empty list.
        /// </summary>
        internal static bool ThrowIfFileFailures(List<Exception> errors, string operation)
        {
            if (errors.Count > 0)
            {
                throw errors.Count == 1
                    ? new SoapFaultException($"An error occurred while {operation}:", errors[0])
                    : new SoapFaultException($"Multiple errors occurred while {operation}:", new AggregateException(errors));
            }

            return false;
        }

        /// <summary>
        /// A missing Range header, or one containing "bytes=0-" such as "bytes=0-1023", sends the
        /// event. A header such as "bytes=1024-" does not, so a resumed download is not counted
        /// twice.
        /// </summary>
        private void SendOnDemandEvent()
        {
            var request = Request.HttpRequest;
            string rangeHeaderValue = request.Headers.Range;

            //send event when file is downloaded first time only
            if (string.IsNullOrEmpty(rangeHeaderValue) || rangeHeaderValue.Contains("bytes=0-", StringComparison.OrdinalIgnoreCase))
            {
                SendEvent(NotificationEventType.OnDemand, Transaction.FilesIds);
            }
        }

        private void SendOnChangeEvent(IReadOnlyCollection<string> savedFileIds)
        {
            SendEvent(NotificationEventType.OnChange, savedFileIds);
        }

        /// <summary>
        /// Any exception from the event manager is wrapped in a fault naming the event type and the
        /// comma-joined file ids.
        /// </summary>
        private void SendEvent(NotificationEventType eventType, IReadOnlyCollection<string> fileIds)
        {
            try
            {
                _vaultServerEventManager.SendInitiatingEvent(RequestSender, InnovatorServerUrl, fileIds, eventType);
            }
            catch (Exception ex)
            {
                throw new SoapFaultException($"Failed to send vault server event '{eventType}' for files with ids {string.Join(",", fileIds)}", ex);
            }
        }

        /// <summary>
        /// The result is copied into responseDom with LoadXml, replacing its content before the
        /// fault check, so OutDom holds a fault response too. Only XmlException is wrapped. A fault
        /// response throws a fault that carries the server document with status 0.
        /// </summary>
        private async Task SendRequestToInnovatorServer(XmlDocument inDomXml, string soapAction, XmlDocument responseDom)
        {
            WriteTrace("Enter", "SendRequestToInnovatorServer: " + InnovatorServerUrl?.ToString() + " " + soapAction + " " + inDomXml?.DocumentElement?.OuterXml);
            XmlDocument xmlResult;
            string responseOuterXml;

            try
            {
                xmlResult = await _httpRequestService.SendRequestAsync(
                    RequestSender,
                    InnovatorServerUrl,
                    inDomXml.DocumentElement.OuterXml,
                    GetRequestHeaders(soapAction));
                responseOuterXml = xmlResult.OuterXml;
                responseDom.LoadXml(responseOuterXml);
            }
            catch (XmlException ex)
            {
                throw new SoapFaultException(nameof(SendRequestToInnovatorServer), ex);
            }

            if (XmlUtils.HasFault(xmlResult, false))
            {
                throw new SoapFaultException(xmlResult, default(HttpStatusCode));
            }

            WriteTrace("Exit", "SendRequestToInnovatorServer: " + responseOuterXml);
        }

        /// <summary>
        /// The uploaded checksum and size replace the client values. Client values that are present
        /// must agree: the checksum ignoring case, the size as an exact invariant string. For
        /// example, file_size "1024" with TotalBytes 1024 passes, while "1,024" throws an
        /// ArgumentException, which VaultServerMain reports as 500.
        /// </summary>
        private static void SetIntegrityFileProperties(XmlElement node, VaultTransactionFileUploadState uploadState)
        {
            if (node == null || uploadState == null)
            {
                return;
            }

            var checksum = XmlUtils.GetItemProperty(node, "checksum");
            var fileSize = XmlUtils.GetItemProperty(node, "file_size");
            var uploadedChecksum = uploadState.FileChecksum.ToString();
            if (!string.IsNullOrEmpty(checksum) && !checksum.Equals(uploadedChecksum, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid client checksum");
            }

            XmlUtils.SetItemProperty(node.OwnerDocument, node, "checksum", uploadedChecksum);

            var totalBytes = uploadState.State.TotalBytes.ToString(CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(fileSize) && !totalBytes.Equals(fileSize, StringComparison.Ordinal))
            {
                throw new ArgumentException("Invalid client file size");
            }
            XmlUtils.SetItemProperty(node.OwnerDocument, node, "file_size", totalBytes);
        }

        /// <summary>
        /// Wraps any exception in a fault. Unlike the other overload, a fault response is returned
        /// rather than thrown, so callers must check it, as CheckFilesPermissions does.
        /// </summary>
        internal async Task<XmlDocument> SendRequestToInnovatorServer(string inXml, string soapAction)
        {
            WriteTrace("Enter", "SendRequestToInnovatorServer: " + InnovatorServerUrl?.ToString() + " " + soapAction + " " + inXml);

            XmlDocument result;
            try
            {
                result = await _httpRequestService.SendRequestAsync(
                    RequestSender,
                    InnovatorServerUrl,
                    inXml,
                    GetRequestHeaders(soapAction));
            }
            catch (Exception ex)
            {
                throw new SoapFaultException(nameof(SendRequestToInnovatorServer), ex);
            }

            WriteTrace("Exit", "SendRequestToInnovatorServer: " + result?.OuterXml);

            return result;
        }

        /// <summary>
        /// Does nothing unless GetRequestHeaders has prepared at least one request other than
        /// Logoff.
        /// </summary>
        internal virtual void CloseInnovatorSession()
        {
            if (_innovatorSessionStarted)
            {
                CloseInnovatorSessionImplementation();
            }
        }

        /// <summary>
        /// Runs without being awaited. The logoff goes through a cloned request service that is
        /// disposed afterwards, and failures surface only through the log in SentLogoutRequest. The
        /// clone requires _httpRequestService to be the concrete HttpRequestService.
        /// </summary>
        private void CloseInnovatorSessionImplementation()
        {
            WriteTrace("Enter", "CloseInnovatorSession: " + InnovatorServerUrl?.ToString());
            // sending outside the method
            // to make sure that this and Logout request will be sent before
            // as close session will run long
            // It can cause connection reset error for Chromium based browsers
            // because IIS closes active user session and new one can't be initiated
            // this may lead to other communications issues
            Task.Run(async () =>
            {
                using (IHttpRequestService requestService = ((HttpRequestService)_httpRequestService).Clone())
                {
                    XmlDocument responseDom = await SentLogoutRequest("CloseInnovatorSession", requestService);
                    WriteTrace("OnLogout", "The logout request was sent with result: " + responseDom.OuterXml);
                }
            });
        }

        /// <summary>
        /// Sends a logoff with skip_unlock set. The Logoff action does not set the session flag
        /// again. Any failure is logged and rethrown with scriptName as the message prefix.
        /// </summary>
        private async Task<XmlDocument> SentLogoutRequest(string scriptName, IHttpRequestService httpRequestService)
        {
            try
            {
                var result = await httpRequestService.SendRequestAsync(
                    RequestSender,
                    InnovatorServerUrl,
                    "<logoff skip_unlock='1' />",
                    GetRequestHeaders("Logoff"));
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Logoff Failed");
                throw new SoapFaultException(scriptName + " failed: " + ex.Message);
            }
        }

        /// <summary>
        /// A form field takes precedence over the HTTP header of the same name. Nothing is added
        /// when both are empty.
        /// </summary>
        internal void CopySpecifiedHeader(string headerName, ICollection<KeyValuePair<string, string>> headers)
        {
            var headerValue = string.IsNullOrEmpty(Request.Form.Get(headerName)) ?
                (string)Request.HttpRequest.Headers[headerName] :
                Request.Form.Get(headerName);
            if (!string.IsNullOrEmpty(headerValue))
            {
                headers.Add(KeyValuePair.Create(headerName, headerValue));
            }
        }

        /// <summary>
        /// Each call generates a fresh VAULTTOKEN. VAULTID is copied only for the apply actions
        /// (compared ignoring case) while a Transaction is active. As a side effect, the method
        /// marks the session as started for any non-empty action other than Logoff.
        /// </summary>
        internal IEnumerable<KeyValuePair<string, string>> GetRequestHeaders(string soapAction)
        {
            var headers = new List<KeyValuePair<string, string>>
            {
                KeyValuePair.Create("SOAPAction", soapAction),
                KeyValuePair.Create("LIKEVALIDATEUSER", "1"),
                KeyValuePair.Create("VAULTTOKEN", global::Aras.Utils.VaultServerTokenGenerator.GenerateToken())
            };

            if (string.Equals(soapAction, "VaultApplyAml", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(soapAction, "VaultApplyItem", StringComparison.OrdinalIgnoreCase))
            {
                if (Transaction != null)
                {
                    CopySpecifiedHeader("VAULTID", headers);
                }
            }

            CopySpecifiedHeader("LOCALE", headers);
            CopySpecifiedHeader("TIMEZONE_NAME", headers);

            if (!string.IsNullOrEmpty(soapAction) && !string.Equals(soapAction, "Logoff", StringComparison.OrdinalIgnoreCase))
            {
                _innovatorSessionStarted = true;
            }

            return headers;
        }

        /// <summary>
        /// Builds a resolver on each call, with GetItem headers, which also marks the session as
        /// started. The file stream is opened only if the resolver invokes GetFileStream. The first
        /// resolved entry is used, so the resolver must return at least one.
        /// </summary>
        internal async Task<ContentTypeInfo> GetContType(string fileName, string fileTypeId, IVaultFile vaultFile)
        {
            WriteTrace("Enter", "GetContType");

            var resolver = _fileTypeResolverFactory.Create(
                InnovatorServerUrl,
                _cache,
                VaultServerOptions,
                RequestSender,
                DatabaseName,
                GetRequestHeaders("GetItem"),
                _httpRequestService,
                _logger);

            var resolverContext = new FileTypeResolverContext
            {
                FileName = fileName,
                UserDefinedFileTypeId = fileTypeId,
                GetFileStream = () => vaultFile.OpenReadAsync()
            };

            var contTypes = await resolver.Resolve(resolverContext);

            WriteTrace("Exit", "GetContType(" + contTypes[0].MimeType + "," + contTypes[0].Extension + ")");
            return contTypes[0];
        }

        /// <summary>
        /// Appends Body, then an element named after SoapAction plus Response, then Result holding
        /// msg. For example, SoapAction BeginTransaction yields BeginTransactionResponse/Result.
        /// </summary>
        internal void MakeResponseMessage(XmlDocument xmlDom, string msg)
        {
            if (xmlDom == null)
            {
                xmlDom = new XmlDocument();
            }

            XmlElement body = XmlUtils.MakeBody(xmlDom);
            XmlNode bodyResponse = body.AppendChild(xmlDom.CreateElement(SoapAction + "Response"));
            XmlNode resultNode = bodyResponse.AppendChild(xmlDom.CreateElement("Result"));
            resultNode.InnerText = msg;
        }

        /// <summary>
        /// Writes a SOAP fault from the server back to the client: it sets the status code, or the
        /// error header when the status is 0, and copies the whole Envelope. A faultactor holding
        /// InnovatorServerUrl is inserted before detail, or appended when there is no detail. A
        /// ContextResponseException with the final status is set on the context features.
        /// </summary>
        private void SendErrorAndStop(XmlDocument inXml, HttpStatusCode httpStatus)
        {
            WriteTrace("Enter", "SendErrorAndStop");

            if (httpStatus != 0)
            {
                HttpResponse.StatusCode = (int)httpStatus;
            } else
            {
                HttpResponse.Headers[XVaultDownloadError] = "Error";
            }

            XmlDocument bodyDom = new XmlDocument();
            XmlNode header = inXml.SelectSingleNode($"/*[local-name()='Envelope' and {SoapNamespaceCondition}]");
            XmlNode importHeader = bodyDom.ImportNode(header, true);
            bodyDom.AppendChild(importHeader);

            XmlNode fault = bodyDom.SelectSingleNode($"/*[local-name()='Envelope' and {SoapNamespaceCondition}]/*[local-name()='Body' and {SoapNamespaceCondition}]/*[local-name()='Fault' and {SoapNamespaceCondition}]");
            if (fault != null)
            {
                XmlNode detail = fault.SelectSingleNode("detail");
                XmlElement faultActor = bodyDom.CreateElement("faultactor");
                faultActor.InnerText = InnovatorServerUrl.ToString();
                if (detail != null)
                {
                    fault.InsertBefore(faultActor, detail);
                }
                else
                {
                    fault.AppendChild(faultActor);
                }
            }

            if (OutDom != null && string.CompareOrdinal(OutDom.InnerXml, EmptyXml) != 0)
            {
                OutDom.LoadXml(EmptyXml);

                CloseInnovatorSession();
            }

            HttpResponse.WriteXml(bodyDom);
            var exception = new ContextResponseException("An error occurred while processing the request.",
                HttpResponse.StatusCode);
            HttpResponse.HttpContext.Features.Set(exception);

            LastXMLErrorResponse = bodyDom;
            WriteTrace("Exit", "SendErrorAndStop");
        }

        /// <summary>
        /// Builds a fault from the message alone. The stack trace replaces legacy_faultactor only
        /// when SetErrorMessageStackTrace is enabled. The content type is forced to text/xml
        /// because UploadFile may have set text/plain.
        /// </summary>
        internal void SendErrorAndStop(string errorMessage, HttpStatusCode httpStatus, string stackTrace)
        {
            WriteTrace("Enter", "SendErrorAndStop");

            if (httpStatus != 0)
            {
                HttpResponse.StatusCode = (int)httpStatus;
            } else
            {
                HttpResponse.Headers[XVaultDownloadError] = "Error";
            }

            XmlDocument faultDoc = XmlUtils.MakeFault(errorMessage, false);

            //display stack trace if debug == true
            if (VaultServerOptions.SetErrorMessageStackTrace)
            {
                XmlNode legacyFaultActor = faultDoc.SelectSingleNode("//*[local-name()='legacy_faultactor']");
                if (legacyFaultActor != null)
                    legacyFaultActor.InnerText = stackTrace;
            }

            if (OutDom != null && string.CompareOrdinal(OutDom.InnerXml, EmptyXml) != 0)
            {
                OutDom.LoadXml(EmptyXml);

                CloseInnovatorSession();
            }

            HttpResponse.ContentType = "text/xml";
            HttpResponse.WriteXml(faultDoc);

            var exception = new ContextResponseException(errorMessage,
                HttpResponse.StatusCode);
            HttpResponse.HttpContext.Features.Set(exception);

            LastXMLErrorResponse = faultDoc;
            WriteTrace("Exit", "SendErrorAndStop");
        }

        /// <summary>
        /// If the init behaviour returns false, the method ends without writing anything more.
        /// Otherwise the controller is created for the HTTP method and the action is dispatched.
        /// The named actions write their own responses. The default branch parses the body, runs
        /// the admin or replication actions and writes OutDom.
        /// </summary>
        private async Task VaultServerMainImplementation()
        {
            HttpResponse.ContentType = "text/xml";

            var httpMethod = Request.HttpRequest.Method;

            var initVariablesBehavior = _httpMethodControllerInitVariableBehaviorFactory.CreateInitVariablesBehavior(httpMethod, this);
            if (!initVariablesBehavior.InitGlobalVariables())
            {
                return;
            }

            _httpMethodController = _methodControllerFactory.CreateHttpMethodController(httpMethod, this);

            switch (SoapAction)
            {
                case "GetFile":
                    await _httpMethodController.GetFile();
                    break;
                case "ApplyItem":
                case "ApplyAML":
                    await _httpMethodController.ProcessApplyItem();
                    break;
                case "GetReplicatedFile":
                    await _httpMethodController.GetReplicatedFile();
                    break;
                case "BeginTransaction":
                    await _httpMethodController.ProcessBeginTransaction();
                    break;
                case "CommitTransaction":
                    await _httpMethodController.ProcessCommitTransaction();
                    break;
                case "RollbackTransaction":
                    _httpMethodController.ProcessRollbackTransaction();
                    break;
                case "UploadFile":
                    // Set before the handler runs, because the handler writes the response body.
                    HttpResponse.ContentType = "text/plain";
                    await _httpMethodController.UploadFile();
                    break;
                default:
                    // Reads the whole body as XML. Malformed input throws XmlException, which
                    // VaultServerMain reports as 500.
                    InDom.Load(Request.InputStream);

                    if (string.CompareOrdinal(SoapAction, "PostReplicationTxn") == 0)
                    {
                        await _httpMethodController.PostReplicationTxn();
                    }
                    else
                    {
                        var vreplicationHeader = Request.Headers.Get("VREPLICATION");
                        // An empty or missing VREPLICATION header requires the vadmin user. Any
                        // value lifts that check.
                        var mustBeVAdmin = string.IsNullOrEmpty(vreplicationHeader);
                        AuthenticateUser(mustBeVAdmin);

                        switch (SoapAction)
                        {
                            case "PrepareDeleteFile":
                                await _httpMethodController.PrepareDeleteFile(InDom, OutDom);
                                break;
                            case "ConfirmDeleteFile":
                                await _httpMethodController.ConfirmDeleteFile(InDom, OutDom);
                                break;
                            case "RestoreFile":
                                await _httpMethodController.RestoreFile(InDom, OutDom);
                                break;
                            case "CloneFile":
                                await _httpMethodController.CloneFile(InDom, OutDom);
                                break;
                            case "DeleteClone":
                                await _httpMethodController.DeleteClone(InDom, OutDom);
                                break;
                            case "RenameFile":
                                await _httpMethodController.RenameFile(InDom, OutDom);
                                break;
                            case "ConfirmAddFile":
                                _httpMethodController.ConfirmAddFile(InDom, OutDom);
                                break;
                            default:
                                throw new SoapFaultException("Unknown action specified (" + SoapAction + ")");
                        }
                    }

                    HttpResponse.WriteXml(OutDom);
                    break;
            }
        }

        /// <summary>
        /// Entry point. Faults carrying an XML document go to the document overload, and other
        /// faults go to the message overload with their own status. Any other exception becomes
        /// 500. Nothing is rethrown.
        /// </summary>
        public async Task VaultServerMain()
        {
            try
            {
                await VaultServerMainImplementation();
            }
            catch (SoapFaultException ex)
            {
                _logger.LogError(ex, "An exception occurred processing: {SoapAction}", VeracodeHelper.SanitizeString(SoapAction));
                if (ex.XmlDoc == null)
                {
                    SendErrorAndStop(ex.Message, ex.Status, ex.StackTrace);
                } else
                {
                    SendErrorAndStop((XmlDocument)ex.XmlDoc, ex.Status);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An unhandled exception occurred in processing the request");
                SendErrorAndStop(ex.Message, HttpStatusCode.InternalServerError, ex.StackTrace);
            }

            WriteTrace("Exit", "vaultserver_main");
        }

        /// <summary>
        /// Joins category and message with a space, for example "Enter GetContType".
        /// </summary>
        protected internal void WriteTrace(string category, string message)
        {
            WriteTrace(category + " " + message);
        }

        /// <summary>
        /// The message is passed through the sanitizing helper before it is logged at Information
        /// level.
        /// </summary>
        protected internal void WriteTrace(string message)
        {
            _logger.LogInformation(VeracodeHelper.SanitizeString(message));
        }
    }
}
