/*
 * Handles vault actions sent over OData. The path after /odata selects BeginTransaction,
 * UploadFile, CommitTransaction or RollbackTransaction, which is turned into the matching SOAP
 * request and run by a new ODataVaultServer. Whatever the vault server writes to the response is
 * discarded. The middleware then builds its own reply from the server's documents: a JSON
 * transaction id, a JSON error, or, for a commit, a multipart batch response made by converting
 * the AML back to OData through the Innovator server. Every reply written carries OData-Version
 * 4.0.
 */
using Aras.OAuth.Configuration;
using Aras.Vault.Server.HttpMethodController;
using Aras.Vault.Server.Plugins.Abstractions;
using Aras.Vault.Server.Transaction;
using Aras.Vault.Server.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Primitives;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Net.Mime;
using System.Security;
using System.Text;
using System.Web;
using System.Xml;

namespace Aras.Vault.Server
{
    internal class VaultODataMiddleware : IMiddleware
    {
		private readonly ClientConfiguration _oauthClientConfiguration;
		private readonly IVaultTransactionsStorage _transactionsStorage;
		private readonly IMemoryCache _cache;
		private readonly IVaultFactory _vaultFactory;
		private readonly IInnovatorServerUrlProvider _innovatorServerUrlProvider;
		private readonly IHttpRequestService _httpRequestService;
		private readonly ILoggerFactory _loggerFactory;
		private readonly ILogger _logger;
		private readonly VaultServerOptions _applicationState;
		/// <summary>
		/// Set by ExecuteRequestByVaultServer and used by SendRequestToInnovatorServer, so that
		/// call must come first. The field holds per-request state, and the middleware is
		/// registered as scoped.
		/// </summary>
		private ODataVaultServer _vaultServer;
		private readonly HttpMethodControllerFactory _methodControllerFactory;
		private readonly IVaultServerEventManager _vaultServerEventManager;
		private readonly IRetryHelper _retryHelper;

		/// <summary>
		/// Supplies null services, no-op loggers and default VaultServerOptions in place of
		/// injected ones.
		/// </summary>
		internal VaultODataMiddleware()
			: this(
				null,
				null,
				null,
				null,
				null,
				null,
				NullLoggerFactory.Instance,
				NullLogger<VaultODataMiddleware>.Instance,
				Options.Create(new VaultServerOptions()),
				null,
				null,
				null
			)
		{
		}

		public VaultODataMiddleware(
			ClientConfiguration oauthClientConfiguration,
			IVaultTransactionsStorage transactionsStorage,
			IMemoryCache cache,
			IVaultFactory vaultFactory,
			IInnovatorServerUrlProvider innovatorServerUrlProvider,
			IHttpRequestService httpRequestService,
			ILoggerFactory loggerFactory,
			ILogger<VaultODataMiddleware> logger,
			IOptions<VaultServerOptions> applicationOptions,
			HttpMethodControllerFactory methodControllerFactory,
			IVaultServerEventManager vaultServerEventManager,
			IRetryHelper retryHelper
		) {
			_oauthClientConfiguration = oauthClientConfiguration;
			_transactionsStorage = transactionsStorage;
			_cache = cache;
			_vaultFactory = vaultFactory;
			_httpRequestService = httpRequestService;
			_loggerFactory = loggerFactory;
			_logger = logger;
			_innovatorServerUrlProvider = innovatorServerUrlProvider;
			_applicationState = applicationOptions.Value;
			_methodControllerFactory = methodControllerFactory;
			_vaultServerEventManager = vaultServerEventManager;
			_retryHelper = retryHelper;
		}

		public async Task InvokeAsync(HttpContext context, RequestDelegate next)
		{
			// The request and response come from the VaultServer feature on the context rather
			// than from the context itself.
			var vaultServer = context.Features.Get<VaultServer>();
			var request = vaultServer.Request;
			var response = vaultServer.HttpResponse;
			//Catch output from the IOM extension and ignore it.
			//This should be addressed in IOM
			var nativeTextWriter = response.Body;
			// Stream.Null discards anything written during vault processing. The real stream is
			// restored in finally, before the reply is written.
			response.Body = Stream.Null;

			IODataResponseData responseData = null;
			var resourcePath = GetRequestResourcePath(context.Request.Path);
			try
			{
				PrepareRequestForVaultServer(resourcePath, request);
				var vaultWrapper = await ExecuteRequestByVaultServer(request, response);
				responseData = await GetODataResponseData(request, resourcePath, vaultWrapper);
			}
			catch (NotImplementedException notImplementedException)
			{
				_logger.LogError(notImplementedException, "OData ProcessRequest exception");
				// An unknown vault action becomes a 400 JSON error, and the request then completes
				// normally.
				responseData = new ODataResponseData(400, "application/json", FormatErrorMessage("400", notImplementedException.Message));
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, "OData ProcessRequest exception");
				responseData = new ODataResponseData(500, "application/json", FormatErrorMessage("500", exception.Message));
				// Other exceptions still prepare a 500 JSON reply. The finally block writes it,
				// and then the exception propagates to earlier middleware.
				throw;
			}
			finally
			{
				response.Body = nativeTextWriter;
				//Output behaviour is different in comparison to Http Methods
				//We need add additional OData headers and always use Content-Type:application/..
				//So better use simple response function like InResponseWritePlainText instead of ResponseWriteHttpOutput
				response.Headers["OData-Version"] = (StringValues)"4.0";
				// For UploadFile, or a BeginTransaction response without a Result node,
				// OutputMessage is null, so the 200 reply has an empty body.
				response.StatusCode = responseData.StatusCode;
				response.ContentType = responseData.ContentType;
				//It's preferred to first use await when calling an asynchronous method instead of accessing the task's Result property
				//As microsoft advises that classes should be disposed asynchronously when they offer no synchronous disposal, 
				//this implementation was chosen
				await using var writer = new StreamWriter(response.Body, Encoding.UTF8, -1, true);
				writer.NewLine = "\r\n";
				await writer.WriteAsync(responseData.OutputMessage);
			}
		}

		internal static void PrepareRequestForVaultServer(PathString resourcePath, IHttpRequest request)
		{
			// Action names are matched case-sensitively. Begin, Commit and Rollback also get a
			// SOAP envelope in the XMLData form field, while UploadFile sets only the action
			// header.
			if (resourcePath.Equals("/vault.BeginTransaction", StringComparison.Ordinal))
			{
				request.Headers["SOAPAction"] = "BeginTransaction";
				request.SetRequestFormProperty(new NameValueCollection { {
					"XMLData",
					ODataVaultServer.XMLDataForBeginTransaction
				} });
			}
			else if (resourcePath.Equals("/vault.UploadFile", StringComparison.Ordinal))
			{
				request.Headers["SOAPAction"] = "UploadFile";
			}
			else if (resourcePath.Equals("/vault.CommitTransaction", StringComparison.Ordinal))
			{
				request.Headers["SOAPAction"] = "CommitTransaction";
				request.SetRequestFormProperty(new NameValueCollection {{
					"XMLData",
					ODataVaultServer.XMLDataForCommitTransaction
				}});
			}
			else if (resourcePath.Equals("/vault.RollbackTransaction", StringComparison.Ordinal))
			{
				request.Headers["SOAPAction"] = "RollbackTransaction";
				request.SetRequestFormProperty(new NameValueCollection {{
					"XMLData",
					ODataVaultServer.XMLDataForRollbackTransaction
				}});
			}
			else
			{
				// This exception is caught in InvokeAsync and turned into a 400 reply.
				throw new NotImplementedException($"Vault method \"{resourcePath}\" is not implemented");
			}
		}

		internal async Task<IODataResponseData> GetODataResponseData(
			IHttpRequest request, PathString resourcePath, IODataVaultWrapper vaultWrapper)
		{
			string responseMessage = null;
			var responseStatusCode = 200;
			var responseContentType = "application/json";
			// A SOAP fault in the last error response takes priority over any action-specific
			// result and yields a 500 JSON error.
			if (vaultWrapper.LastXMLErrorResponse != null && XmlUtils.HasFault(vaultWrapper.LastXMLErrorResponse, true))
			{
				responseStatusCode = 500;
				responseMessage = FormatErrorMessage("500", XmlUtils.GetFaultString(vaultWrapper.LastXMLErrorResponse));
			}
			else if (resourcePath.Equals("/vault.BeginTransaction", StringComparison.Ordinal))
			{
				var resultNode = vaultWrapper.OutDom.SelectSingleNode("//BeginTransactionResponse/Result");
				if (resultNode != null)
				{
					var transactionId = resultNode.InnerText;
					// Example: Result text abc gives {"transactionId":"abc"}.
					responseMessage = string.Format(CultureInfo.InvariantCulture, "{{\"transactionId\":\"{0}\"}}", transactionId);
				}
			}
			else if (resourcePath.Equals("/vault.CommitTransaction", StringComparison.Ordinal))
			{
				//Get odata service root
				var requestPart = vaultWrapper.BatchRequestParts[0];
				// BatchRequestParts was filled by ODataVaultServer's constructor for commit
				// requests. The service root is derived as there: the authority plus the segments
				// through "odata/".
				var partUri = new Uri(requestPart.Uri);
				var odataServiceUrl = partUri.GetLeftPart(UriPartial.Authority);
				foreach (var uriSegment in partUri.Segments)
				{
					odataServiceUrl += uriSegment;
					if (uriSegment.Equals("odata/", StringComparison.OrdinalIgnoreCase))
						break;
				}

				XmlNode requestNode;
				// For a POST, the AML sent to Innovator is converted back; this is InDom, which
				// GetTransactionFiles sets from the toAML conversion. For other methods, the
				// result item in OutDom is used.
				if (requestPart.Method.Equals("POST", StringComparison.OrdinalIgnoreCase))
				{
					requestNode = vaultWrapper.InDom.SelectSingleNode("//Item");
				}
				else
				{
					requestNode = vaultWrapper.OutDom.SelectSingleNode("//Item");
				}

				// The request item is inserted as raw XML, while the other values are inserted as
				// escaped text.
				var amlRequestJsonData = string.Format(CultureInfo.InvariantCulture,
					@"
<Item type=""Method"" action=""ODataRequestConvert"">
<action>toJSON</action>
<method>{0}</method>
<url>{1}</url>
<service_root>{2}</service_root>
<request_body>{3}</request_body>
<headers>{4}</headers>
</Item>", SecurityElement.Escape(requestPart.Method), SecurityElement.Escape(requestPart.Uri),
					SecurityElement.Escape(odataServiceUrl), requestNode.OuterXml, SecurityElement.Escape(requestPart.RawHeadersData));

				var convertResponse = await SendRequestToInnovatorServer(amlRequestJsonData, "ApplyItem");
				var odataResponse = convertResponse;

				var headers = odataResponse.SelectSingleNode("//Result/Item/headers");
				var body = odataResponse.SelectSingleNode("//Result/Item/body");
				var statusCode = odataResponse.SelectSingleNode("//Result/Item/status_code");

				var contentType = new ContentType(request.Headers["Content-Type"]);
				// Example: status_code 201 gives statusCodeString "Created", so the part starts
				// with "HTTP/1.1 201 Created". A code with no enum name prints as its number.
				var numberCode = int.Parse(statusCode.InnerText, CultureInfo.InvariantCulture);
				var statusCodeString = ((HttpStatusCode)numberCode).ToString();
				responseMessage = string.Format(CultureInfo.InvariantCulture,
					"--{0}\r\nContent-Type: application/http\r\n\r\n" +
					"HTTP/1.1 {1} {2}\r\n" +
					"{3}\r\n" +
					"{4}\r\n" +
					"--{0}--", contentType.Boundary, numberCode.ToString(CultureInfo.InvariantCulture), statusCodeString, headers.InnerText, body.InnerText);
				// The reply reuses the boundary from the request's Content-Type, so the client
				// reads the single response part with the boundary it sent.
				responseContentType = "multipart/mixed; boundary=" + contentType.Boundary;
				// Session closing, blocked for commits since the vault server's constructor, is
				// allowed and performed only after the toJSON conversion has used the session.
				vaultWrapper.CloseSessionAllowed = true;
				vaultWrapper.CloseInnovatorSession();
			}
			return new ODataResponseData(responseStatusCode, responseContentType, responseMessage);
		}

		internal virtual async Task<IODataVaultWrapper> ExecuteRequestByVaultServer(IHttpRequest request, HttpResponse response)
		{
			// A new vault server is created on each call. It is kept in _vaultServer for
			// SendRequestToInnovatorServer, and wrapped so that GetODataResponseData can read its
			// documents after VaultServerMain finishes.
			_vaultServer = new ODataVaultServer(request, response, _applicationState,
			    new HttpMethodControllerInitVariablesBehaviorFactory(_innovatorServerUrlProvider),
				null,
				null,
				new FileTypeResolverFactory(),
				_transactionsStorage,
				_oauthClientConfiguration,
				_loggerFactory.CreateLogger<ODataVaultServer>(),
				_cache,
				_vaultFactory,
				_httpRequestService,
				_methodControllerFactory,
				_vaultServerEventManager,
				_retryHelper
			);
			await _vaultServer.VaultServerMain();
			return new ODataVaultWrapper(_vaultServer);
		}

		internal virtual async Task<XmlDocument> SendRequestToInnovatorServer(string inXml, string soapAction)
		{
			var responseResult = await _vaultServer.SendRequestToInnovatorServer(inXml, soapAction);
			return responseResult;
		}

		internal static PathString GetRequestResourcePath(PathString path)
		{
			// Example: "/odata/vault.UploadFile" gives "/vault.UploadFile". The "/odata" prefix
			// matches case-insensitively, and a path without it yields an empty path, which
			// PrepareRequestForVaultServer rejects.
			path.StartsWithSegments("/odata", StringComparison.OrdinalIgnoreCase, out var odataPath);
			return odataPath;
		}

		internal static string FormatErrorMessage(string errorCode, string errorDescription)
		{
			// The description is JSON-escaped, so quotes in exception messages cannot break the
			// object. Example: ("400", "bad") gives {"error":{"code":"400","message":"bad"}}.
			return string.Format(CultureInfo.InvariantCulture, "{{\"error\":{{\"code\":\"{0}\",\"message\":\"{1}\"}}}}",
				errorCode, HttpUtility.JavaScriptStringEncode(errorDescription));
		}
    }
}
