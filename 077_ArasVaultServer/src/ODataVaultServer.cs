/*
 * Extends the vault server for OData calls. For a commit, the constructor parses the multipart
 * batch body into RequestParts and blocks session closing. GetTransactionFiles then converts the
 * first batch part to AML through the Innovator server once, stores the result in InDom, and runs
 * the base logic. CloseInnovatorSession acts only while CloseSessionAllowed is true, which the
 * OData middleware turns back on after its own final Innovator call.
 */
using System.Globalization;
using System.Net.Mime;
using System.Security;
using Aras.IOM.ServerExtensions;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.OAuth.Configuration;
using Aras.Vault.Server.Interface;
using Aras.Vault.Server.Transaction;
using Aras.Vault.Server.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.AspNetCore.Http;
using Aras.Vault.Server.HttpMethodController;

namespace Aras.Vault.Server
{
	internal class ODataVaultServer : VaultServer
	{
		private bool amlFromJSONWasRequested = false;
		/// <summary>
		/// SOAP envelopes that the OData middleware supplies as the XMLData form field for the
		/// matching vault actions.
		/// </summary>
		internal const string XMLDataForBeginTransaction = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" ><SOAP-ENV:Body><BeginTransaction></BeginTransaction></SOAP-ENV:Body></SOAP-ENV:Envelope>";
		internal const string XMLDataForCommitTransaction = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" ><SOAP-ENV:Body><CommitTransaction></CommitTransaction></SOAP-ENV:Body></SOAP-ENV:Envelope>";
		internal const string XMLDataForRollbackTransaction = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" ><SOAP-ENV:Body><RollbackTransaction></RollbackTransaction></SOAP-ENV:Body></SOAP-ENV:Envelope>";
		internal bool CloseSessionAllowed { get; set; } = true;
		internal BatchRequestPart[] RequestParts { get; }

		public ODataVaultServer(IHttpRequest request, HttpResponse response,
			VaultServerOptions httpVaultServerOptionsState,
			IHttpMethodControllerInitVariablesBehaviorFactory httpMethodControllerInitVariableBehaviorFactory,
			IRequestSender requestSender, IAuthenticatorFactory oauthAuthenticatorFactory,
			IFileTypeResolverFactory fileTypeResolverFactory,
			IVaultTransactionsStorage transactionsStorage, ClientConfiguration oauthClientConfiguration,
			ILogger<ODataVaultServer> logger, IMemoryCache cache, IVaultFactory vaultFactory,
			IHttpRequestService httpRequestService, HttpMethodControllerFactory methodControllerFactory,
			IVaultServerEventManager vaultServerEventManager, IRetryHelper retryHelper)
			: base(request, response, httpVaultServerOptionsState, httpMethodControllerInitVariableBehaviorFactory,
				  requestSender, oauthAuthenticatorFactory, fileTypeResolverFactory,
				  transactionsStorage, oauthClientConfiguration, logger, cache, vaultFactory,
				  httpRequestService, methodControllerFactory, vaultServerEventManager, retryHelper)
		{
			if (Request.Headers["SOAPAction"] == "CommitTransaction")
			{
				CloseSessionAllowed = false;
				// The whole body is read only for commit requests, so RequestParts stays null for
				// every other action.
				using var reader = new StreamReader(Request.InputStream);
				var requestBody = reader.ReadToEnd();
				var contentType = new ContentType(Request.Headers["Content-Type"]);
				RequestParts = BatchRequestPart.ParseBatchRequestContent(requestBody, contentType.Boundary, Request.HttpRequest.Scheme);
			}
		}

		internal override async Task<IReadOnlyCollection<IVaultFile>> GetTransactionFiles(string transactionId)
		{
			if (!amlFromJSONWasRequested)
			{
				//Request transfrom to aml
				var part = RequestParts[0];
				var partUri = new Uri(part.Uri);
				var innovatorServerOrigin = partUri.GetLeftPart(UriPartial.Authority);
				foreach (var uriSegment in partUri.Segments)
				{
					innovatorServerOrigin += uriSegment;
					if (uriSegment.Equals("odata/", StringComparison.OrdinalIgnoreCase))
						break;
				}
				// Every value is XML-escaped before it goes into the ODataRequestConvert AML, and
				// the toAML result becomes InDom.
				var amlRequest = string.Format(CultureInfo.InvariantCulture,
					@"
				<Item type=""Method"" action=""ODataRequestConvert"">
					<action>toAML</action>
					<method>{0}</method>
					<url>{1}</url>
					<service_root>{2}</service_root>
					<request_body>{3}</request_body>
				</Item>", SecurityElement.Escape(part.Method), SecurityElement.Escape(part.Uri),
					SecurityElement.Escape(innovatorServerOrigin), SecurityElement.Escape(part.Body));

				InDom = await SendRequestToInnovatorServer(amlRequest, "ApplyItem");
				// The flag makes the conversion run only once per instance, even if
				// GetTransactionFiles is called again.
				amlFromJSONWasRequested = true;
			}

			var transactionFiles = await base.GetTransactionFiles(transactionId);
			return transactionFiles;
		}

		internal override void CloseInnovatorSession()
		{
			// CloseSessionAllowed starts true and is cleared in the constructor for commits, which
			// keeps the session open for later Innovator calls.
			if (CloseSessionAllowed)
			{
				base.CloseInnovatorSession();
			}
		}
    }
}
