/*
 * Handles the vault's POST operations: applying items with attached multipart files, beginning,
 * committing and rolling back file transactions, chunked uploads, queuing replication, and SOAP
 * file-maintenance commands. These commands move files between the permanent, recycle-bin,
 * transaction and failed-transaction containers. Uploaded files land in the current transaction's
 * container first; a commit moves them to permanent, runs the AML apply, renames them and commits,
 * and a failure sends them to the failed-transaction container instead. The SOAP commands read
 * Item elements under the SOAP Body and validate ids and names with CheckFilePathComponent before
 * building file options. They report failures through ThrowIfFileFailures and then write an "Ok"
 * response. All methods share the Vault instance from the base class (its InDom, OutDom,
 * Transaction and Request), so InDom must be loaded before it is queried.
 */
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using Aras.Vault.Server.Exceptions;
using Aras.Vault.Server.Interface;
using Aras.Vault.Server.ModelBinding;
using Aras.Vault.Server.Plugins.Abstractions;
using Aras.Vault.Server.Transaction;
using Aras.Vault.Server.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Asp = Microsoft.AspNetCore.Http;

namespace Aras.Vault.Server.HttpMethodController {
    internal class PostHttpMethodController : BaseHttpMethodController
    {
        /// <summary>
        /// Selects the SOAP Body under the root Envelope, matching elements by local name and
        /// accepting either the standard SOAP 1.1 envelope namespace or no namespace, so both
        /// namespaced and bare envelopes are read.
        /// </summary>
        private const string SoapBodyNodeXPath =
            "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]";

        private readonly ILogger<PostHttpMethodController> _logger;
        /// <summary>
        /// Replication work is written here and processed elsewhere, which lets PostReplicationTxn
        /// answer before replication runs.
        /// </summary>
        private readonly ReplicationChannel _channel;
        private readonly IVaultFactory _vaultFactory;
        private readonly IVaultRequestService _vaultRequestService;
        private readonly UploadFileAction _uploadFileAction;

        public PostHttpMethodController(VaultServer vault
            , ReplicationChannel channel
            , IVaultFactory vaultFactory
            , IVaultRequestService vaultRequestService
            , UploadFileAction uploadFileAction
            , ILogger<PostHttpMethodController> logger) : base(vault)
        {
            _channel = channel;
            _vaultFactory = vaultFactory;
            _vaultRequestService = vaultRequestService;
            _uploadFileAction = uploadFileAction;
            _logger = logger;
            HttpMethod = "POST";
        }

        /// <summary>
        /// Requires Vault.Transaction to be set, because each file is created with the current
        /// transaction id; the form field name becomes the file id and each upload is written into
        /// that transaction's container.
        /// </summary>
        private async Task SaveFilesIntoTransactionContainers(IFormFileCollection httpFileCollection)
        {
            foreach (var file in httpFileCollection)
            {
                string fileId = file.Name;
                string fileName = file.FileName;
                // Keeps only the part after the last backslash, e.g. "C:\docs\a.txt" becomes
                // "a.txt"; with no backslash LastIndexOf returns -1, so Substring(0) keeps the
                // whole name.
                string simpleFileName = fileName.Substring(fileName.LastIndexOf(@"\", StringComparison.Ordinal) + 1);
                // Id and name are checked before they are used to build a file path in the
                // container.
                VaultServer.CheckFilePathComponent("fileID", fileId);
                VaultServer.CheckFilePathComponent("fileName", simpleFileName);
                var vaultFile = _vaultFactory.NewFile(new VaultFileOptions
                {
                    DbName = Vault.DatabaseName,
                    FileId = fileId,
                    FileName = simpleFileName,
                    TransactionId = Vault.Transaction.Id
                });
                try
                {
                    await using var targetStream = await vaultFile.OpenWriteAsync();
                    await file.CopyToAsync(targetStream);
                }
                catch (Exception e)
                {
                    // A failed write is handed to ThrowIfFileFailures with the "saving file(s)"
                    // context; its return value is discarded, so whatever happens comes from that
                    // call itself.
                    _ = VaultServer.ThrowIfFileFailures(new List<Exception> { e }, "saving file(s)");
                }
            }
        }

        /// <summary>
        /// Parses the "XMLdata" form field into the shared InDom; an XML parse error is turned into
        /// a SOAP fault prefixed with the caller's name so the client sees which operation failed.
        /// </summary>
        private void InitVaultInDomUsingRequest(string scriptName)
        {
            try
            {
                Vault.InDom.LoadXml(Vault.Request.Form.Get("XMLdata"));
            }
            catch (XmlException error)
            {
                throw new SoapFaultException(scriptName + ": Invalid xml data (" + error.Message + ")");
            }
        }

        /// <summary>
        /// Applies an item together with uploaded files: if no transaction is open, one is started
        /// for this request, and the files are saved into it. For an implicit transaction the files
        /// are moved, applied, renamed and committed here; otherwise they wait for
        /// ProcessCommitTransaction.
        /// </summary>
        public override async Task ProcessApplyItem()
        {
            Trace.Write("Enter", "ProcessApplyItem");
            
            // InDom is loaded first so the later apply step reads the request's XML.
            InitVaultInDomUsingRequest("ProcessApplyItem");
            if (Vault.Transaction == null)
            {
                // Starts a transaction with no file ids; the id it returns is discarded because
                // later steps read it from Vault.Transaction, and the IsImplicit check below
                // decides whether this request finishes the transaction.
                _ = Vault.BeginTransaction(Array.Empty<string>(), true);
            }

            // Files are written to the transaction container before any move, so a failure here
            // leaves nothing in the permanent container.
            await SaveFilesIntoTransactionContainers(Vault.Request.HttpRequest.Form.Files);

            if (Vault.Transaction.IsImplicit)
            {
                var transactionId = Vault.Transaction.Id;
                var transactionFiles = await Vault.GetTransactionFiles(transactionId);
                // Files reach the permanent container before the apply runs, and
                // RenameFilesAfterApplyAml then works on the same file list.
                await Vault.MoveFilesToPermanentContainer(transactionFiles);

                try
                {
                    await Vault.VaultApplyAml(Vault.SoapAction);
                    await Vault.RenameFilesAfterApplyAml(transactionFiles);
                }
                catch (SoapFaultException)
                {
                    // A SOAP fault from the apply undoes the implicit transaction, and the
                    // original fault is rethrown unchanged.
                    await Vault.RollbackImplicitTransaction(transactionFiles);
                    throw;
                }
                catch (Exception exception)
                {
                    // Any other error moves the files to the failed-transaction container and
                    // still commits the transaction record before rethrowing, so the transaction
                    // is closed either way.
                    await MoveFilesToFailedTransaction(transactionFiles);
                    Vault.CommitTransaction(transactionId, transactionFiles);
                    throw;
                }
                Vault.CommitTransaction(transactionId, transactionFiles);
            }
            else
            {
                Vault.MakeResponseMessage(Vault.OutDom, "OK");
            }

            // The session is closed and OutDom written only when no exception escaped; the fault
            // paths above skip both.
            Vault.CloseInnovatorSession();
            Vault.HttpResponse.WriteXml(Vault.OutDom);
            Trace.Write("Exit", "ProcessApplyItem");
        }

        /// <summary>
        /// Opens an explicit transaction, optionally bound to existing files whose ids come from
        /// the request XML, and answers with the new transaction id.
        /// </summary>
        public override async Task ProcessBeginTransaction()
        {
            var filesIds = Array.Empty<string>();
            string inDomString = Vault.Request.Form.Get("XMLData");

            if (!string.IsNullOrEmpty(inDomString))
            {
                Vault.InDom.LoadXml(inDomString);

                // Finds only the first File Item under ApplyItem or AML whose action is neither
                // add nor create; by XPath rules an Item with no action attribute fails the !=
                // tests and is not matched.
                var xmlDeclaredItems =
                    Vault.InDom.SelectSingleNode("//*[self::ApplyItem or self::AML]/Item[@type='File' and @action!='add' and @action!='create']");
                if (xmlDeclaredItems != null)
                {
                    // An idlist attribute such as "A,B" yields ["A","B"]; otherwise the single id
                    // attribute is used, and permissions are checked for those ids before the
                    // transaction is opened.
                    filesIds = xmlDeclaredItems.Attributes["idlist"] != null
                        ? xmlDeclaredItems.Attributes["idlist"].Value.Split(',')
                        : new[] { xmlDeclaredItems.Attributes["id"].Value };
                    await Vault.CheckFilesPermissions(filesIds);
                }
            }
            var transactionId = Vault.BeginTransaction(filesIds, false);
            Vault.MakeResponseMessage(Vault.OutDom, transactionId);
            Vault.CloseInnovatorSession();
            Vault.HttpResponse.WriteXml(Vault.OutDom);
            Trace.Write("Exit", "ProcessApplyItem");           
        }

        /// <summary>
        /// Finishes an explicit transaction; Vault.Transaction must already be set because its Id
        /// is read without a null check.
        /// </summary>
        public override async Task ProcessCommitTransaction()
        {
            Trace.Write("Enter", "ProcessCommitTransaction");

            InitVaultInDomUsingRequest("ProcessCommitTransaction");
            var transactionId = Vault.Transaction.Id;
            // The presence of an AML element selects "ApplyAML", otherwise "ApplyItem", and that
            // choice also picks which empty-marker path is tested.
            var applyAction = Vault.InDom.SelectSingleNode("//AML") == null ? "ApplyItem" : "ApplyAML";
            var emptyNodeXPath = string.Equals(applyAction, "ApplyItem", StringComparison.Ordinal)
                ? "//ApplyItem/empty"
                : "//AML/empty";            

            // With no empty child under the chosen element, the request is treated as an upload
            // commit that moves and applies files; with the marker, only the transaction is
            // committed, with no file list.
            var isUploadOperation = Vault.InDom.SelectSingleNode(emptyNodeXPath) == null;
            if (isUploadOperation)
            {
                await ProcessUploadCommitTransaction(transactionId, applyAction);
            }
            else
            {
                ProcessDownloadCommitTransaction(transactionId);
            }

            Vault.CloseInnovatorSession();
            Vault.HttpResponse.WriteXml(Vault.OutDom);
            Trace.Write("Exit", "ProcessCommitTransaction");
        }

        /// <summary>
        /// Rolls back the current transaction unless the request carries an ApplyItem/empty marker,
        /// in which case nothing is rolled back and only the response is written; an empty or
        /// missing XMLData leaves InDom as it was before this call.
        /// </summary>
        public override void ProcessRollbackTransaction()
        {
            string inDomString = Vault.Request.Form.Get("XMLData");
            if (!string.IsNullOrEmpty(inDomString))
            {
                Vault.InDom.LoadXml(inDomString);
            }

            if (Vault.InDom.SelectSingleNode("//ApplyItem/empty") == null)
            {
                try
                {
                    Vault.RollbackTransaction(Vault.Transaction.Id);
                }
                catch (Exception exception)
                {
                    // Any rollback error is reported to the client as a SOAP fault carrying the
                    // original message.
                    throw new SoapFaultException(string.Format(CultureInfo.InvariantCulture,
                        "Rollback transaction failure due the following error: {0}", exception.Message));
                }
            }

            Vault.CloseInnovatorSession();
            Vault.HttpResponse.WriteXml(Vault.OutDom);
            Trace.Write("Exit", "ProcessApplyItem");
         }

        /// <summary>
        /// Answers "Ok" straight away and hands the replication to the channel reader. The work
        /// item captures the server URL, database, user, token info, InDom and headers now, while
        /// the request is still alive.
        /// </summary>
        public override async Task PostReplicationTxn()
        {
            Vault.MakeResponseMessage(Vault.OutDom, "Ok");
            
            //we can not re-use InnovatorHttpRequest when transfer data to another thread
            //because after completion of InnovatorHttpRequest stream will be disposed
            //so we need to create copy of content of the stream
            await _channel.Writer.WriteAsync(new ReplicationWorkItem(Vault.InnovatorServerUrl, Vault.DatabaseName, 
                Vault._userName, Vault._tokenValidationInfo, Vault.InDom, GetInnovatorRequestHeaders()));
        }

        /// <summary>
        /// Builds the headers for the background request: a user-validation flag, a freshly
        /// generated vault token, and LOCALE and TIMEZONE_NAME copied from the incoming request
        /// through CopySpecifiedHeader.
        /// </summary>
        internal IReadOnlyList<KeyValuePair<string, string>> GetInnovatorRequestHeaders()
        {
            var requestHeaders = new List<KeyValuePair<string, string>>
            {
                //switch off validating this request in innovator and skip authnz in innovator,
                //so vault can work without mathching use account or file system credentials
                KeyValuePair.Create("LIKEVALIDATEUSER", "1"),
                //we can re-use innovator session for authz in another thread because SinglePageSession is a short-time token
                //we need to send vault token to validate request in innovator
                KeyValuePair.Create("VAULTTOKEN", Aras.Utils.VaultServerTokenGenerator.GenerateToken())
            };

            Vault.CopySpecifiedHeader("LOCALE", requestHeaders);
            Vault.CopySpecifiedHeader("TIMEZONE_NAME", requestHeaders);

            return requestHeaders;
        }

        /// <summary>
        /// Binds one upload chunk from the HTTP request and passes it with the current transaction
        /// to UploadFileAction; a binding failure raises ModelBindingException before anything is
        /// written.
        /// </summary>
        public override Task UploadFile()
        {
            if (!FileUploadInfoViewModelBinder.Bind(Vault.Request.HttpRequest, out var fileUploadInfo))
                throw new ModelBindingException("Can't bind model.");

            return _uploadFileAction.Execute(Vault.Transaction, fileUploadInfo);
        }

        /// <summary>
        /// Moves each listed file from the permanent container to the recycle bin. Ids not found in
        /// permanent are skipped without error, and a move failure is passed to ThrowIfFileFailures
        /// at once instead of being collected.
        /// </summary>
        public override async Task PrepareDeleteFile(XmlDocument inXml, XmlDocument outXml)
        {
            Trace.Write("Enter", "PrepareDeleteFile");

            XmlNodeList NodeListItem = inXml.SelectNodes(SoapBodyNodeXPath + "/PrepareDeleteFile/Item");
            foreach (XmlElement NodeItem in NodeListItem)
            {
                var fileId = NodeItem.GetAttribute("id");
                VaultServer.CheckFilePathComponent("fileID", fileId);

                var nullableVaultFile = _vaultFactory.TryGetFile(new VaultFileOptions { DbName = Vault.DatabaseName, FileId = fileId }, VaultFileContainer.Permanent, out var vaultFile);

                if (nullableVaultFile)
                {
                    try
                    {
                        await vaultFile.MoveToAsync(VaultFileContainer.RecycleBin);
                    }
                    catch (Exception e)
                    {
                        _ = VaultServer.ThrowIfFileFailures(new List<Exception> { e }, "preparing file(s) to delete");
                    }
                }
            }
            Vault.MakeResponseMessage(outXml, "Ok");
            Trace.Write("Exit", "PrepareDeleteFile");
        }

        /// <summary>
        /// Only checks that each listed file exists in the permanent container and moves nothing; a
        /// missing file is reported through ThrowIfFileFailures with a FileNotFoundException at
        /// that item.
        /// </summary>
        public override void ConfirmAddFile(XmlDocument inXml, XmlDocument outXml)
        {
            Trace.Write("Enter" , "ConfirmAddFile");
            XmlNodeList NodeListItem = inXml.SelectNodes(SoapBodyNodeXPath + "/ConfirmAddFile/Item");
            foreach (XmlElement NodeItem in NodeListItem)
            {
                var fileId = NodeItem.GetAttribute("id");
                VaultServer.CheckFilePathComponent("fileID", fileId);

                var nullableVaultFile = _vaultFactory.TryGetFile(new VaultFileOptions
                {
                    DbName = Vault.DatabaseName,
                    FileId = fileId
                }, VaultFileContainer.Permanent, out var vaultFile);

                if (!nullableVaultFile)
                {
                    _ = VaultServer.ThrowIfFileFailures(new List<Exception> { new FileNotFoundException("File with id " + fileId + " was not found in permanent container.") }, "confirming file(s) saving");
                }
            }
            Vault.MakeResponseMessage(outXml, "Ok");
            Trace.Write("Exit", "ConfirmAddFile");
        }

        /// <summary>
        /// Deletes each listed file from the recycle bin, skipping ids not found there. Errors are
        /// collected so the remaining items are still processed, then reported together after the
        /// loop.
        /// </summary>
        public override async Task ConfirmDeleteFile(XmlDocument inXml, XmlDocument outXml)
        {
            Trace.Write("Enter", "ConfirmDeleteFile");

            XmlNodeList NodeListItem = inXml.SelectNodes(SoapBodyNodeXPath + "/ConfirmDeleteFile/Item");

            var errors = new List<Exception>();
            foreach (XmlElement NodeItem in NodeListItem)
            {
                string fileId = NodeItem.GetAttribute("id");
                VaultServer.CheckFilePathComponent("fileID", fileId);

                var nullableVaultFile = _vaultFactory.TryGetFile(new VaultFileOptions
                {
                    DbName = Vault.DatabaseName,
                    FileId = fileId
                }, new[] { VaultFileContainer.RecycleBin }, out var vaultFile);

                if (nullableVaultFile)
                {
                    try
                    {
                        await vaultFile.DeleteAsync();
                    }
                    catch (Exception e)
                    {
                        errors.Add(e);
                    }
                }
            }
            
            _ = VaultServer.ThrowIfFileFailures(errors, "deleting file(s)");
            Vault.MakeResponseMessage(outXml, "Ok");
            Trace.Write("Exit", "ConfirmDeleteFile");
        }


        /// <summary>
        /// Moves each listed file from the recycle bin back to permanent; errors are collected and
        /// reported after all items.
        /// </summary>
        public override async Task RestoreFile(XmlDocument inXml, XmlDocument outXml)
        {
            Trace.Write("Enter", "RestoreFile");

            XmlNodeList NodeListItem = inXml.SelectNodes(SoapBodyNodeXPath + "/RestoreFile/Item");
            var errors = new List<Exception>();

            foreach (XmlElement NodeItem in NodeListItem)
            {
                string fileId = NodeItem.GetAttribute("id");
                VaultServer.CheckFilePathComponent("fileID", fileId);

                bool inRecycleBin = _vaultFactory.TryGetFile(new VaultFileOptions
                {
                    DbName = Vault.DatabaseName,
                    FileId = fileId
                }, VaultFileContainer.RecycleBin, out var vaultFile);

                bool inPermanent = _vaultFactory.TryGetFile(new VaultFileOptions
                {
                    DbName = Vault.DatabaseName,
                    FileId = fileId
                }, VaultFileContainer.Permanent, out _);

                // A file in both containers is refused because restoring it would collide with the
                // permanent copy; a file in neither is reported as not found.
                if (inRecycleBin && inPermanent)
                {
                    errors.Add(new InvalidOperationException("File with id " + fileId + " is already present in permanent container."));
                }
                else if (!inRecycleBin && !inPermanent)
                {
                    errors.Add(new FileNotFoundException("File with id " + fileId + " was not found in the specified containers."));
                }
                else
                {
                    try
                    {
                        // This branch is also reached when only the permanent copy exists; if the
                        // recycle-bin lookup left vaultFile null, nothing is moved and no error is
                        // added.
                        if (vaultFile != null) await vaultFile.MoveToAsync(VaultFileContainer.Permanent);
                    }
                    catch (Exception e)
                    {
                        errors.Add(e);
                    }
                }
            }
            _ = VaultServer.ThrowIfFileFailures(errors, "restoring file(s)");
            Vault.MakeResponseMessage(outXml, "Ok");
            Trace.Write("Exit", "RestoreFile");
        }

        /// <summary>
        /// Copies each oldId file to newId. If source_vault and target_vault both exist and differ,
        /// the copy is downloaded from the source vault; otherwise it is copied locally from the
        /// permanent or recycle-bin container. The first failure stops the loop, so later items are
        /// not processed, and the collected error is reported after it.
        /// </summary>
        public override async Task CloneFile(XmlDocument inXml, XmlDocument outXml)
        {
            Trace.Write("Enter", "CloneFile");

            XmlNodeList NodeListItem = inXml.SelectNodes(SoapBodyNodeXPath + "/CloneFile/Item");
            
            var errors = new List<Exception>();
            foreach (XmlElement NodeItem in NodeListItem)
            {
                var oldFileId = NodeItem.GetAttribute("oldId");
                var newFileId = NodeItem.GetAttribute("newId");
                var sourceVault = NodeItem.SelectSingleNode("source_vault")?.InnerText;
                var targetVault = NodeItem.SelectSingleNode("target_vault")?.InnerText;
                var oldFileName = NodeItem.SelectSingleNode("old_file_name")?.InnerText;
                // A missing new_file_name falls back to the old name.
                var newFileName = 
                    NodeItem.SelectSingleNode("new_file_name")?.InnerText 
                    ?? oldFileName;

                VaultServer.CheckFilePathComponent("oldId", oldFileId);
                VaultServer.CheckFilePathComponent("newId", newFileId);
                // File names are optional here and are validated only when present; the ids are
                // always validated.
                if (!string.IsNullOrEmpty(oldFileName))
                {
                    VaultServer.CheckFilePathComponent("oldName", oldFileName);
                }
                if (!string.IsNullOrEmpty(newFileName))
                {
                    VaultServer.CheckFilePathComponent("newName", newFileName);
                }

                var newFileOptions = new VaultFileOptions
                {
                    DbName = Vault.DatabaseName,
                    FileId = newFileId,
                    FileName = newFileName
                };
                
                // An existing permanent file with the new id is not overwritten; the error is
                // recorded and the loop stops.
                if (_vaultFactory.TryGetFile(newFileOptions, VaultFileContainer.Permanent, out _))
                {
                    errors.Add(new InvalidOperationException("File with id " + newFileId + " already exists."));
                    break;
                }
                var newVaultFile = _vaultFactory.NewFile(newFileOptions);
                
                if (sourceVault != null && targetVault != null && sourceVault != targetVault)
                {
                    if (string.IsNullOrEmpty(oldFileName))
                    {
                        errors.Add(new ArgumentException("File name must be specified for downloading a file from another vault."));
                        break;
                    }
                    
                    // Only the file name is escaped: source "S", database "D", id "F" and name "a
                    // b.txt" give "S?dbName=D&fileId=F&fileName=a%20b.txt".
                    var downloadUri = new Uri(string.Format(CultureInfo.InvariantCulture,
                        "{0}?dbName={1}&fileId={2}&fileName={3}", sourceVault,
                        Vault.DatabaseName, oldFileId, Uri.EscapeDataString(oldFileName)));
                    
                    try
                    {
                        await _vaultRequestService.DownloadFile(Vault.RequestSender, downloadUri, newVaultFile,
                            Vault.GetRequestHeaders("GetReplicatedFile"));
                    }
                    catch (Exception e)
                    {
                        Trace.Write("CloneFile failed with exception: " + e.Message);
                        errors.Add(e);
                        break;
                    }
                    // A successful download skips the local copy below.
                    continue;
                }
                // The source is looked up in both the permanent and recycle-bin containers, so a
                // file already sent to the recycle bin can still be cloned.
                var nullableOldVaultFile = _vaultFactory.TryGetFile(
                    new VaultFileOptions
                    {
                        DbName = Vault.DatabaseName,
                        FileId = oldFileId,
                        FileName = oldFileName
                    }, new[]
                    {
                        VaultFileContainer.Permanent,
                        VaultFileContainer.RecycleBin
                    },
                    out var oldVaultFile);

                if (!nullableOldVaultFile)
                {
                    errors.Add(new FileNotFoundException("File with id " + oldFileId + " was not found in the specified containers."));
                    break;
                }
                
                try
                {
                    await oldVaultFile.CopyToAsync(newVaultFile);
                }
                catch (Exception e)
                {
                    errors.Add(e);
                    break;
                }
            }

            _ = VaultServer.ThrowIfFileFailures(errors, "copying file(s)");
            Vault.MakeResponseMessage(outXml, "Ok");
            Trace.Write("Exit", "CloneFile");
        }

        /// <summary>
        /// Deletes the clone under each newId from the permanent container, skipping ids not found
        /// there; errors are collected and reported after all items.
        /// </summary>
        public override async Task DeleteClone(XmlDocument inXml, XmlDocument outXml)
        {
            Trace.Write("Enter", "DeleteClone");

            XmlNodeList NodeListItem = inXml.SelectNodes(SoapBodyNodeXPath + "/DeleteClone/Item");
            
            var errors = new List<Exception>();
            foreach (XmlElement NodeItem in NodeListItem)
            {
                var fileId = NodeItem.GetAttribute("newId");
                VaultServer.CheckFilePathComponent("newId", fileId);

                if (_vaultFactory.TryGetFile(new VaultFileOptions { 
                    DbName = Vault.DatabaseName,
                    FileId = fileId
                }, VaultFileContainer.Permanent, out var vaultFile))
                {
                    try
                    {
                        await vaultFile.DeleteAsync();
                    }
                    catch (Exception e)
                    {
                        errors.Add(e);
                    }
                }
            }
            
            _ = VaultServer.ThrowIfFileFailures(errors, "deleting file(s) copy(ies)");
            Vault.MakeResponseMessage(outXml, "Ok");
            Trace.Write("Exit", "DeleteClone");
        }

        /// <summary>
        /// Renames each listed file from oldName to newName in the permanent or recycle-bin
        /// container; all three values are validated first, and the first missing file or rename
        /// failure stops the loop.
        /// </summary>
        public override async Task RenameFile(XmlDocument inXml, XmlDocument outXml)
        {
            Trace.Write("Enter", "RenameFile");

            XmlNodeList NodeListItem = inXml.SelectNodes(SoapBodyNodeXPath + "/RenameFile/Item");
            var errors = new List<Exception>();
            foreach (XmlElement NodeItem in NodeListItem)
            {
                var fileId = NodeItem.GetAttribute("id");
                var oldName = NodeItem.GetAttribute("oldName");
                var newName = NodeItem.GetAttribute("newName");
                Trace.Write("RenameFile", oldName+":"+newName);
                
                VaultServer.CheckFilePathComponent("fileID", fileId);
                VaultServer.CheckFilePathComponent("oldName", oldName);
                VaultServer.CheckFilePathComponent("newName", newName);
                                
                var nullableVaultFile = _vaultFactory.TryGetFile(new VaultFileOptions
                    {
                        DbName = Vault.DatabaseName, 
                        FileId = fileId, 
                        FileName = oldName
                    }, new[]
                    {
                        VaultFileContainer.Permanent,
                        VaultFileContainer.RecycleBin
                    }, out var vaultFile);
                
                if (!nullableVaultFile)
                {
                    errors.Add(new FileNotFoundException("File with id " + fileId + " was not found in the specified containers."));
                    break;
                }

                try
                {
                    await vaultFile.RenameAsync(newName);
                }
                catch (Exception e)
                {
                    errors.Add(e);
                    break;
                }
            }

            _ = VaultServer.ThrowIfFileFailures(errors, "renaming file(s)");
            Vault.MakeResponseMessage(outXml, "Ok");
            Trace.Write("Exit", "RenameFile");
        }

        /// <summary>
        /// The order matters: the transaction's files are listed, moved to permanent, applied,
        /// renamed and only then committed. A failure at any step moves the files to the
        /// failed-transaction container and leaves the transaction uncommitted.
        /// </summary>
        private async Task ProcessUploadCommitTransaction(string transactionId, string applyAction)
        {
            var transactionFiles = await Vault.GetTransactionFiles(transactionId);
            try
            {
                await Vault.MoveFilesToPermanentContainer(transactionFiles);
                await Vault.VaultApplyAml(applyAction);
                
                await Vault.RenameFilesAfterApplyAml(transactionFiles);
                Vault.CommitTransaction(transactionId, transactionFiles);
            }
            catch (SoapFaultException)
            {
                // A SOAP fault is rethrown as is, so the client gets its original message.
                await MoveFilesToFailedTransaction(transactionFiles);
                throw;
            }            
            catch (Exception exception)
            {
                await MoveFilesToFailedTransaction(transactionFiles);
                // Any other error is wrapped in a SOAP fault, so the client always receives one.
                throw new SoapFaultException(string.Format(CultureInfo.InvariantCulture, "Commit transaction failure due the following error: {0}", exception.Message));
            }
        }

        /// <summary>
        /// Moves the files one by one; a failed move is logged with the file id and skipped, so one
        /// bad file does not keep the others from being moved and no move error leaves this method.
        /// </summary>
        private async Task MoveFilesToFailedTransaction(IReadOnlyCollection<IVaultFile> transactionFiles)
        {
            foreach (var vaultFile in transactionFiles)
            {
                try
                {
                    await vaultFile.MoveToAsync(VaultFileContainer.FailedTransaction);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Failed to move file with id {FileId} to failed transaction container",
                        vaultFile.Id);
                }
            }
        }

        private void ProcessDownloadCommitTransaction(string transactionId)
        {
            // A download transaction has no uploaded files, so it is committed with a null file
            // list.
            Vault.CommitTransaction(transactionId, null);
        }
    }
}
