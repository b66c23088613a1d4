/*
 * Serves the three vault transaction operations (begin, commit and rollback) that clients call as
 * OData action imports. ProcessVaultOperation picks a handler from the first path segment. Commit
 * and rollback parse and validate a JSON body before any call to the vault, and invalid input
 * surfaces as BadRequestException. Every handler then goes through MakeVaultRequest, which sends a
 * SOAP action through the injected IVaultUtils. MakeVaultRequest turns transport failures and
 * vault fault messages into JSON error responses with status 500, and otherwise passes the reply
 * text to an operation-specific success builder. RedirectToVaultIfNeeded simply forwards to
 * ODataRequestController together with the stored server connection.
 */
using Aras.IOM;
using Aras.Server.ConfigurableWebServices.Exceptions;
using Aras.Server.OData;
using Microsoft.OData.UriParser;
using System;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Xml;

namespace Aras.Server.ConfigurableWebServices
{
    internal class CwsVaultOperations : ICwsVaultOperations
    {
        private readonly IVaultUtils _vaultUtils;
        private readonly IServerConnection _serverConnection;
        public CwsVaultOperations(IVaultUtils vaultUtils, IServerConnection serverConnection)
        {
            _vaultUtils = vaultUtils;
            _serverConnection = serverConnection;
        }

        public IODataResponse RedirectToVaultIfNeeded(IODataRules odataRules, XmlDocument responseDocument)
        {
            return ODataRequestController.RedirectToVaultIfNeeded(odataRules, responseDocument, _serverConnection);
        }

        public IODataResponse ProcessVaultOperation(ODataPath odataPath, string serviceRoot, string requestBody)
        {
            // Any identifier other than the three vault action names yields null, so a null result
            // means the path is not a vault operation.
            return odataPath.FirstSegment.Identifier switch
            {
                "VaultCommitTransaction" => ProcessCommitTransaction(requestBody),
                "VaultBeginTransaction" => ProcessBeginTransaction(serviceRoot),
                "VaultRollbackTransaction" => ProcessRollbackTransaction(requestBody),
                _ => null
            };
        }

        private IODataResponse ProcessCommitTransaction(string requestBody)
        {
            var requestData = ParseRequest<CommitTransactionRequestModel>(requestBody);
            ValidateRequest(requestData);

            var aml = _vaultUtils.BuildCommitTransactionAml(requestData);
            // A fresh GUID string is the multipart boundary. The same value goes into the body
            // builder and the Content-Type header, and the two must stay identical so the vault
            // can split the parts.
            var boundary = Guid.NewGuid().ToString();
            var commitTransactionRequestBody = _vaultUtils.BuildCommitTransactionRequestBody(aml, boundary);
            var contentType = "multipart/form-data; boundary=" + boundary;

            return MakeVaultRequest("CommitTransaction", commitTransactionRequestBody, requestData.TransactionId, contentType);
        }

        private IODataResponse ProcessBeginTransaction(string serviceRoot)
        {
            // Begin sends no body, so body defaults to an empty string and no transaction id is
            // passed. The success builder reads the new transaction id from the vault's XML reply.
            return MakeVaultRequest("BeginTransaction", successResponseBuilder: responseText =>
            {
                var resultXmlDocument = new XmlDocument();
                resultXmlDocument.LoadXml(responseText);
                // The XPath "//Result" matches the first Result element at any depth of the reply.
                var transactionIdNode = resultXmlDocument.SelectSingleNode("//Result");

                var (vaultID, vaultUrl) = _vaultUtils.GetVaultInfo(true);

                // The JSON is assembled by string interpolation, and the values are inserted as
                // they stand. Its fields match the Vault.TransactionInfo complex type that
                // EdmModelBuilder declares. The context URL is formed by appending
                // "$metadata#Vault.TransactionInfo" directly to serviceRoot.
                var responseBody = $"{{\"@odata.context\":\"{serviceRoot}$metadata#Vault.TransactionInfo\"," +
                        $"\"transaction_id\":\"{transactionIdNode.InnerText}\",\"vault_url\":\"{vaultUrl}\"," +
                        $"\"vault_id\":\"{vaultID}\"}}";

                return new JSONResponse(responseBody, 200);
            });
        }

        private IODataResponse ProcessRollbackTransaction(string requestBody)
        {
            var requestData = ParseRequest<RollbackTransactionRequestModel>(requestBody);
            ValidateRequest(requestData);

            return MakeVaultRequest("RollbackTransaction", transactionId: requestData.TransactionId);
        }

        private T ParseRequest<T>(string requestBody)
        {
            try
            {
                return _vaultUtils.ParseRequest<T>(requestBody);
            }
            catch (JsonException ex)
            {
                // JsonException messages contain full CLR type names of the request models. These
                // names are swapped for the short words "File" and "RequestModel" before the text
                // reaches the client in the 400 error.
                var message = ex.Message.Replace(typeof(CommitTransactionFile).FullName, "File", StringComparison.Ordinal)
                    .Replace(typeof(CommitTransactionRequestModel).FullName, "RequestModel", StringComparison.Ordinal)
                    .Replace(typeof(RollbackTransactionRequestModel).FullName, "RequestModel", StringComparison.Ordinal);
                throw new BadRequestException($"Request could not be understood by the server due to error in request body: {message}", ex);
            }
        }

        private IODataResponse MakeVaultRequest(string soapAction, string body = "", string transactionId = null, string contentType = null,
            Func<string, IODataResponse> successResponseBuilder = null)
        {
            HttpWebResponse response;
            try
            {
                response = _vaultUtils.MakeVaultRequest(soapAction, body, transactionId, contentType);
            }
            catch (WebException webException) when (webException.Response == null || (webException.Response as HttpWebResponse).StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                return JSONResponse.FromErrorMessage("Vault Server is not available.", 500);
            }
            catch (WebException webException)
            {
                // For other HTTP errors, the vault's own fault message is preferred whenever the
                // error body contains one.
                var errorText = _vaultUtils.GetResponseText(webException.Response as HttpWebResponse);
                if (_vaultUtils.TryGetFaultMesage(errorText, out var faultMessage))
                {
                    return JSONResponse.FromErrorMessage(faultMessage, 500);
                }

                var statusCode = (webException.Response as HttpWebResponse).StatusCode;
                // With no fault message, the vault's status code is reported instead. For example,
                // a 404 gives "An error occurred on the Vault Server side: 404 NotFound.". In
                // every case the client receives 500.
                return JSONResponse.FromErrorMessage($"An error occurred on the Vault Server side: {(int)statusCode} {statusCode}.", 500);
            }

            var responseText = _vaultUtils.GetResponseText(response);

            // A successful HTTP status can still carry a fault in its body, so the text is checked
            // before the success builder runs.
            if (_vaultUtils.TryGetFaultMesage(responseText, out var faultMessage2))
            {
                return JSONResponse.FromErrorMessage(faultMessage2, 500);
            }

            // Commit and rollback pass no builder, so on success they answer 204 with an empty
            // body.
            successResponseBuilder ??= _ => new TextResponse(string.Empty, 204);
            return successResponseBuilder(responseText);
        }

        /// <summary>
        /// Checks run in order, and the first failure throws. A request missing both transaction_id
        /// and Files therefore reports only transaction_id. The null-file check must precede the
        /// name and id checks, because those lambdas dereference each file.
        /// </summary>
        private static void ValidateRequest(CommitTransactionRequestModel requestData)
        {
            if (requestData.TransactionId == null)
            {
                throw new BadRequestException("'transaction_id' property is missing.");
            }

            if (requestData.Files == null)
            {
                throw new BadRequestException("'Files' collection is missing.");
            }

            if (requestData.Files.Length == 0)
            {
                throw new BadRequestException("There are no 'Files' in request.");
            }

            if (requestData.Files.Any(file => file == null))
            {
                throw new BadRequestException("File in 'Files' collection must not be null.");
            }

            if (requestData.Files.Any(file => string.IsNullOrWhiteSpace(file.Name)))
            {
                throw new BadRequestException("'name' property is missing in 'Files'.");
            }

            if (requestData.Files.Any(file => file.Id == null))
            {
                throw new BadRequestException("'id' property is missing in 'Files'.");
            }
        }

        /// <summary>
        /// Rollback needs only a transaction id and has no file list to check.
        /// </summary>
        private static void ValidateRequest(RollbackTransactionRequestModel requestData)
        {
            if (requestData.TransactionId == null)
            {
                throw new BadRequestException("'transaction_id' property is missing.");
            }
        }
    }
}
