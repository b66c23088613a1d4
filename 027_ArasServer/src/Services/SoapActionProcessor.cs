/*
 * Runs one SOAP action inside a database transaction and turns its outcome into a response
 * document. ProcessSoapAction applies the action, checks the result, handles vault file clones and
 * deletions, commits, and then runs post-transaction work. A failure before commit rolls back and
 * rethrows, while a failure after commit is logged and reported in the response. Physical file
 * work records how far it got in a FilesProcessingStage, so RollbackVaultAndThrow and
 * RevertPhysicalFiles undo only the stages that ran.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Xml;

namespace Aras.Server.Services
{
    internal class SoapActionProcessor : ISoapActionProcessor
    {
        private readonly Core.DBClasses.Interfaces.ITransactionManager _transactionManager;
        private readonly Core.IRequestXmlValidator _requestXmlValidator;
        private readonly Core.Abstractions.Internal.ITransaction _transaction;
        private readonly Core.Abstractions.Internal.IVaultTransaction _vaultTransaction;
        private readonly Core.AccessControl.Mandatory.IEnvironmentAttributeModuleInternal _environmentAttributeModule;
        private readonly Core.Abstractions.Internal.IErrorLookup _errorLookup;
        private readonly Core.Abstractions.Internal.IServerEnvironment _serverEnvironment;
        private readonly Core.Abstractions.Internal.IDerivedRelationshipsChangeTracker _derivedRelationshipsChangeTracker;
        private readonly Core.ICache _cache;
        private readonly Core.Abstractions.Internal.IApplySoapAction _applySoapAction;
        private readonly Core.IInnovatorSession _innovatorSession;
        private readonly Core.ISystemEventProvider _systemEvent;
        private readonly ILogger _logger;

        public SoapActionProcessor(
            Core.DBClasses.Interfaces.ITransactionManager transactionManager,
            Core.IRequestXmlValidator requestXmlValidator,
            Core.Abstractions.Internal.ITransaction transaction,
            Core.Abstractions.Internal.IVaultTransaction vaultTransaction,
            Core.AccessControl.Mandatory.IEnvironmentAttributeModuleInternal environmentAttributeModule,
            Core.Abstractions.Internal.IErrorLookup errorLookup,
            Core.Abstractions.Internal.IServerEnvironment serverEnvironment,
            Core.Abstractions.Internal.IDerivedRelationshipsChangeTracker derivedRelationshipsChangeTracker,
            Core.ICache cache,
            Core.Abstractions.Internal.IApplySoapAction applySoapAction,
            Core.IInnovatorSession innovatorSession,
            Core.ISystemEventProvider systemEventProvider,
            ILogger<SoapActionProcessor> logger)
        {
            _transactionManager = transactionManager;
            _requestXmlValidator = requestXmlValidator;
            _transaction = transaction;
            _vaultTransaction = vaultTransaction;
            _environmentAttributeModule = environmentAttributeModule;
            _errorLookup = errorLookup;
            _serverEnvironment = serverEnvironment;
            _cache = cache;
            _applySoapAction = applySoapAction;
            _innovatorSession = innovatorSession;
            _systemEvent = systemEventProvider;
            _derivedRelationshipsChangeTracker = derivedRelationshipsChangeTracker;
            _logger = logger;
        }

        public void ValidateRequestXml(XmlDocument requestXml)
        {
            _requestXmlValidator.Validate(requestXml);
        }

        public XmlDocument ProcessSoapAction(string soapAction, XmlDocument requestDom)
        {
            XmlDocument responseDom = Core.BaseXml.CreateNewXMLDocument();

            // Set only after CommitTransactions returns. It decides whether a later exception is
            // rethrown or only logged and reported in the response.
            bool isCommited = false;
            _transactionManager.BeginTransaction();
            try
            {
                _environmentAttributeModule.EvaluateEnvironmentAttributes();

                // Fills responseDom with the action's result; the following steps inspect or
                // record that same document.
                _applySoapAction.Apply(soapAction, requestDom, responseDom, true);

                _derivedRelationshipsChangeTracker.FlushTracks();

                _cache.AddCacheMessage(responseDom);
                _transaction.TransactionCheckItemsRelationshipsInternal();
                // A response with a fault that HasNonZeroFault reports aborts here, before vault
                // files are touched or anything is committed.
                AssertNonZeroFault(responseDom);
                // Clones and deletes physical vault files. On a file fault it reverts them and
                // throws, so the commit below is skipped.
                CheckProcessedAction();

                _transactionManager.CommitTransactions();
                isCommited = true;
                // Pending file deletions are confirmed only after the database commit. An error
                // here or in the post-transaction work comes after the commit, so it lands in the
                // logged branch.
                _vaultTransaction.ConfirmDeleteFiles();

                OnAfterMainTransaction(responseDom, soapAction);
            }
            catch (Exception exception)
            {
                // Rolls back whatever is still open, including a transaction started while sending
                // post-transaction emails.
                if (_transactionManager.HasActiveTransactions)
                {
                    _transactionManager.RollbackTransactions();
                }

                if (isCommited)
                {
                    // The database changes are already committed, so the caller gets the response
                    // with an added post_transaction_exception message instead of an exception.
                    Core.Soap.SetMessage(responseDom, "post_transaction_exception", "An error occurred during the post-transaction logic. Please check the logs for details.");
                    _logger.LogError(exception, exception.Message);
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // Runs on success and on every failure path.
                _transaction.UnlockMerge();
            }

            return responseDom;
        }

        private void CheckProcessedAction()
        {
            var rollbackResponseDom = Core.BaseXml.CreateNewXMLDocument();
            var filesProcessingStage = FilesProcessingStage.NoFilesProcessed;
            try
            {
                // The returned stage tells how far file processing got before a fault, so the
                // revert knows which steps to undo.
                filesProcessingStage = ProcessPhysicalFiles(rollbackResponseDom);
            }
            catch (Core.InnovatorServerException ex)
            {
                // An exception yields no stage, so the revert runs as if both cloning and deletion
                // had happened.
                RollbackVaultAndThrow(FilesProcessingStage.FilesClonedAndDeleted, rollbackResponseDom, ex);
            }

            // A fault recorded in the file-processing response rolls back the database
            // transactions here, before the files are reverted and an exception is thrown.
            if (Core.Soap.HasAnyFault(rollbackResponseDom))
            {
                _transactionManager.RollbackTransactions();
                RollbackVaultAndThrow(filesProcessingStage, rollbackResponseDom, null);
            }
        }

        private static void AssertNonZeroFault(XmlDocument responseDom)
        {
            if (Core.Soap.HasNonZeroFault(responseDom))
            {
                throw new Core.InnovatorServerException(responseDom);
            }
        }

        private void OnAfterMainTransaction(XmlDocument responseDom, string soapAction)
        {
            //For successful complex action execute post methods, promote & workflow e-mails
            if (!Core.Soap.HasAnyFault(responseDom)
                && (_transaction.HasPostMethods() || _transaction.HasPromoteEmails() || _transaction.HasWorkflowEmails()))
            {
                // Post methods run first, outside a transaction. Promote and workflow emails are
                // then sent in a new transaction, committed separately from the main one.
                _transaction.TransactionExecutePostMethods();
                _transactionManager.BeginTransaction();
                _transaction.TransactionSendPromoteEmails();
                _transaction.TransactionSendWorkflowEmails();
                _transactionManager.CommitTransactions();
            }

            //Must be done outside of the transaction.
            if (!Core.Soap.HasAnyFault(responseDom))
            {
                TriggerOnAfterMainTransactionSuccessSystemEvent();
            }

            // Runs whether or not the response holds a fault.
            ProcessValidateUserAction(responseDom, soapAction);
        }

        private void TriggerOnAfterMainTransactionSuccessSystemEvent()
        {
            var args = new Core.OnAfterMainTransactionSuccessEventArgs();
            _systemEvent[Core.Abstractions.Internal.EventSpecificData.OnAfterMainTransactionSuccess].Fire(null, args);
        }

        private void ProcessValidateUserAction(XmlNode response, string soapAction)
        {
            if (string.Equals(soapAction, "validateuser", StringComparison.OrdinalIgnoreCase) &&
                _innovatorSession["aras_validateUserXmlResult_sessionKey"] == null)
            {
                // Only the first validateuser response in a session is stored; later ones leave
                // the stored XML unchanged.
                _innovatorSession["aras_validateUserXmlResult_sessionKey"] = response.OuterXml;
            }
        }

        private FilesProcessingStage ProcessPhysicalFiles(XmlDocument outDom)
        {
            // Both flags are read before any work, so the later checks reflect what was pending at
            // the start.
            bool tsNonEmpty = _vaultTransaction.HasFilesToClone;
            bool deleteTsNonEmpty = _vaultTransaction.HasFilesToDelete;

            if (tsNonEmpty)
            {
                _vaultTransaction.ClonePhysicalFiles(outDom);
                if (Core.Soap.HasAnyFault(outDom))
                {
                    // A clone fault stops before deletion, and this stage tells the revert to
                    // remove only the clones.
                    return FilesProcessingStage.FilesCloned;
                }
            }

            if (deleteTsNonEmpty)
            {
                _vaultTransaction.DeletePhysicalFiles(ref outDom);
                if (Core.Soap.HasAnyFault(outDom))
                {
                    // A delete fault returns the stage that also restores deleted files.
                    return FilesProcessingStage.FilesClonedAndDeleted;
                }
            }

            if (!(tsNonEmpty || deleteTsNonEmpty))
            {
                // With nothing to clone or delete, outDom is reset to an <empty /> document before
                // confirmation.
                outDom.LoadXml("<empty />");
            }

            // The parameter defaults to false, so add confirmation runs unless the parameter is
            // set. Convert.ToBoolean accepts only true or false, ignoring case and surrounding
            // white space, and throws FormatException for any other text.
            bool addFilesConfirmation = Convert.ToBoolean(_serverEnvironment.ServerConfig.GetOperatingParameter("SupressAddFilesConfirmation", "false"), System.Globalization.CultureInfo.InvariantCulture);
            if (!addFilesConfirmation)
            {
                _vaultTransaction.ConfirmAddFiles(outDom);
                return FilesProcessingStage.FilesClonedDeletedAndFilesAddConfirmed;
            }

            return FilesProcessingStage.FilesClonedAndDeleted;
        }

        private void RollbackVaultAndThrow(FilesProcessingStage filesProcessingStage, XmlDocument doResponseDom, Core.InnovatorServerException exception)
        {
            var outDom = Core.BaseXml.CreateNewXMLDocument();

            RevertPhysicalFiles(filesProcessingStage, outDom);

            bool outDomHasFaults = Core.Soap.HasAnyFault(outDom);
            // errorReason comes from the response that recorded the file fault. If an exception is
            // given and no such reason exists, the exception is first written into that document
            // as a SOAP fault.
            var errorReason = Core.Soap.GetHumanReadableFaultMessage(doResponseDom);

            if (exception != null && string.IsNullOrEmpty(errorReason))
            {
                exception.ToSoapFault(doResponseDom);
                errorReason = Core.Soap.GetHumanReadableFaultMessage(doResponseDom);
            }

            // These are positional arguments for the multipleErrors template: an empty slot, the
            // failing step name, the reason, and, only when undoing the files produced a fault, an
            // Undo label with that fault's text.
            string[] messageParams = new string[]
                {
                    string.Empty,
                    "DoPhysicalFiles",
                    errorReason,
                    outDomHasFaults ? "Undo" : string.Empty,
                    outDomHasFaults ? Core.Soap.GetHumanReadableFaultMessage(outDom) : string.Empty
                };
            var newRes = Core.BaseXml.CreateNewXMLDocument();
            Core.Soap.SetErrorMessage(newRes, Core.FaultCodes.Aras_GeneralServerFault, _errorLookup.Lookup("innovatorserver_main_dispatch_multipleErrors", messageParams), null, exception);

            // This method always throws, so callers never continue past it.
            throw new Core.InnovatorServerException(newRes);
        }

        private void RevertPhysicalFiles(FilesProcessingStage filesProcessingStage, XmlDocument outDom)
        {
            Core.Soap.SetResult(outDom, "OK");

            XmlDocument undoDom;

            //revert cloned physical files
            if (filesProcessingStage >= FilesProcessingStage.FilesCloned)
            {
                // The stage checks use >=, relying on FilesProcessingStage values rising in
                // processing order, so a later stage also undoes every earlier step.
                undoDom = Core.BaseXml.CreateNewXMLDocument();
                _vaultTransaction.DeleteClonedFiles(undoDom);
                if (Core.Soap.HasAnyFault(outDom))
                {
                    outDom.LoadXml(undoDom.OuterXml);
                }
            }

            //revert deleted physical files
            if (filesProcessingStage >= FilesProcessingStage.FilesClonedAndDeleted)
            {
                undoDom = Core.BaseXml.CreateNewXMLDocument();
                _vaultTransaction.RestoreDeletedFiles(ref undoDom);
                if (Core.Soap.HasAnyFault(outDom))
                {
                    outDom.LoadXml(undoDom.OuterXml);
                }
            }

            if (filesProcessingStage >= FilesProcessingStage.FilesClonedDeletedAndFilesAddConfirmed)
            {
                // Once add confirmation has run, outDom is reset to <empty />, replacing any undo
                // result copied in above.
                outDom.LoadXml("<empty />");
            }
        }
    }
}
