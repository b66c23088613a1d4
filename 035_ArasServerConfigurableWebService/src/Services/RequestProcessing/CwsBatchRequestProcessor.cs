/*
 * Runs an OData batch request part by part and records a status, body and headers on each part,
 * which PostProcessResult then uses to build the batch response. Plain parts are rebuilt as
 * standalone CWS requests and handed to the single-request processor. Parts holding changesets are
 * validated and packed into one AML Method call, and its XML result is split back onto the inner
 * parts by content id. Every part helper returns true for success and false for failure.
 * ExecuteQueryAsync combines that flag with ContinueOnError to decide whether to stop after a
 * failed part.
 */
using System;
using System.Xml;
using System.Threading.Tasks;
using Aras.Server.ConfigurableWebServices.Extensions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.ConfigurableWebServices.Services.ContextCreators;
using Aras.Server.ConfigurableWebServices.Utils;
using Aras.Server.Core;
using Aras.Server.OData;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices.Services.RequestProcessing
{
	internal class CwsBatchRequestProcessor : CwsRequestProcessorBase<CwsBatchProcessingContext, CwsBatchProcessingContextCreator>
	{
		/// <summary>
		/// Processes each non-changeset part as if it were a standalone request.
		/// </summary>
		private readonly ICwsRequestProcessor<CwsProcessingContext> _cwsRequestProcessor;
		/// <summary>
		/// Builds the per-part processing context from the batch's service name, version, schema
		/// and EDM model.
		/// </summary>
		private readonly CwsProcessingContextCreator _cwsRequestContextCreator;
		/// <summary>
		/// Executes the combined AML for changeset parts in one call.
		/// </summary>
		private readonly IInnovatorRequestsExecutor _innovatorRequestsExecutor;

		public CwsBatchRequestProcessor(
			ICwsRequestValidator cwsRequestValidator,
			ICwsRequestProcessor<CwsProcessingContext> cwsRequestProcessor,
			IInnovatorRequestsExecutor innovatorRequestsExecutor,
			CwsBatchProcessingContextCreator processingContextCreator,
			CwsProcessingContextCreator cwsRequestContextCreator,
			ILogger<CwsBatchRequestProcessor> logger)
			: base(cwsRequestValidator, processingContextCreator, logger)
		{
			_cwsRequestProcessor = cwsRequestProcessor;
			_cwsRequestContextCreator = cwsRequestContextCreator;
			_innovatorRequestsExecutor = innovatorRequestsExecutor;
		}

		protected override async Task ExecuteQueryAsync(CwsBatchProcessingContext processingContext)
		{
			// Parts run strictly in request order, and a failed part ends the loop unless
			// ContinueOnError is set, so parts after that failure are not executed at all.
			foreach (IBatchRequestPart requestPart in processingContext.BatchRequest.RequestParts)
			{
				if (!await TryProcessBatchPartAsync(processingContext, requestPart) && !processingContext.ContinueOnError)
				{
					// Logs the content the failing part recorded before returning.
					_logger.LogActionExecutionWithData("Batch processiong was stopped because of Error", requestPart.ResponseData.ResponseContent);
					return;
				}
			}
		}

		protected override IODataResponse PostProcessResult(CwsBatchProcessingContext processingContext)
		{
			// The batch response is built from the response data each part was given during
			// ExecuteQueryAsync, and ContinueOnError is passed on to that builder.
			return processingContext.BatchRequest.GetODataResponse(processingContext.ContinueOnError);
		}

		/// <summary>
		/// Returns true when the part succeeded and false when it failed, and in both cases leaves
		/// the outcome on requestPart.ResponseData.
		/// </summary>
		private async Task<bool> TryProcessBatchPartAsync(CwsBatchProcessingContext processingContext, IBatchRequestPart requestPart)
		{
			// A changeset part never goes through the single-request processor; all of its inner
			// requests travel together in one AML call.
			if (requestPart.ContainsChangesets)
			{
				// A validation failure has already written a 400 response onto the part.
				if (!ValidateBatchPartWithChangesets(requestPart))
				{
					return false;
				}

				XmlDocument changesetRequest = CreateChangesetRequest(processingContext, requestPart);
				// Failure here means only a SOAP fault from the AML call; see ParseXmlResponse.
				return ParseXmlResponse(_innovatorRequestsExecutor.ApplyAML(changesetRequest, HttpRequestMethod.Post), requestPart);
			}

			// Building and running the part happen inside ProcessRequestWithCatchingExceptions,
			// which yields the IODataResponse whose status decides success.
			IODataResponse singleRequestResponse = await CwsExceptionExtensions.ProcessRequestWithCatchingExceptions(async () =>
			{
				// The part inherits the batch's service name, version, schema definition and EDM
				// model; only the request data comes from the part itself, converted against the
				// batch's service root.
				CwsProcessingContext singleRequestProcessingContext = await _cwsRequestContextCreator.CreateContextAsync(
					processingContext.WebServiceName,
					processingContext.WebServiceVersion,
					processingContext.SchemaDefinition,
					processingContext.EdmModel,
					await CwsRequestDataConverter.ConvertHttpRequestAsync(requestPart, processingContext.Request.ServiceRoot));

				return await _cwsRequestProcessor.ProcessAsync(singleRequestProcessingContext);
			}, _logger);

			// Status, body and headers are copied onto the part so the batch response can include
			// them.
			requestPart.ResponseData.StatusCode = singleRequestResponse.StatusCode;
			requestPart.ResponseData.ResponseContent = singleRequestResponse.ResponseContent;
			requestPart.ResponseData.Headers = singleRequestResponse.GetResponseHeaders();

			// Success means a 2xx status; HasResponseError applies that range and marks the error.
			return HasResponseError(requestPart.ResponseData);
		}

		/// <summary>
		/// Builds an AML Method item for cws_BatchChangesetExecute that carries the batch's service
		/// root, web service name and version, plus one changeset_part element per inner request.
		/// </summary>
		private static XmlDocument CreateChangesetRequest(CwsBatchProcessingContext processingContext, IBatchRequestPart batchRequestPart)
		{
			XmlDocument changesetXmlDocument = BaseXml.CreateNewXMLDocument("<Item type=\"Method\" action=\"cws_BatchChangesetExecute\"><changeset></changeset></Item>");

			XmlItem.SetItemProperty(changesetXmlDocument.DocumentElement, "service_root", processingContext.Request.ServiceRoot);
			XmlItem.SetItemProperty(changesetXmlDocument.DocumentElement, "ws_name", processingContext.WebServiceName);
			// The version is formatted with the invariant culture so its text does not depend on
			// the current culture.
			XmlItem.SetItemProperty(changesetXmlDocument.DocumentElement, "ws_version", processingContext.WebServiceVersion.ToString(System.Globalization.CultureInfo.InvariantCulture));

			XmlNode changesetNode = changesetXmlDocument.SelectSingleNode("./Item/changeset");
			// Each inner request keeps its method, absolute URL, body and content id;
			// ParseXmlResponse uses the content id to match results back.
			foreach (IBatchRequestPart requestPart in batchRequestPart.Changesets)
			{
				string requestAbsoluteUrl = requestPart.RequestData.RequestUri.AbsoluteUri;

				XmlElement changesetItem = changesetXmlDocument.CreateElement("changeset_part");
				changesetNode.AppendChild(changesetItem);

				XmlItem.SetItemProperty(changesetItem, "request_method", requestPart.RequestData.Method);
				XmlItem.SetItemProperty(changesetItem, "request_url", requestAbsoluteUrl);
				XmlItem.SetItemProperty(changesetItem, "request_body", requestPart.RequestData.RequestBody);
				XmlItem.SetItemProperty(changesetItem, "content_id", requestPart.ContentId);

				XmlNode headersNode = BaseXml.AppendNewElementIfNotExist(changesetItem, "headers");
				changesetItem.AppendChild(headersNode);

				// Each request header becomes a header element with name and value attributes.
				foreach (string headerKey in requestPart.RequestData.Headers.Keys)
				{
					XmlElement headerXmlElement = changesetXmlDocument.CreateElement("header");
					headerXmlElement.SetAttribute("name", headerKey);
					headerXmlElement.SetAttribute("value", requestPart.RequestData.Headers[headerKey]);
					headersNode.AppendChild(headerXmlElement);
				}
			}

			return changesetXmlDocument;
		}

		/// <summary>
		/// Maps the AML response back onto the changeset part or onto its inner parts.
		/// </summary>
		private static bool ParseXmlResponse(XmlDocument responseDocument, IBatchRequestPart batchRequestPart)
		{
			// A SOAP fault fails the whole changeset: the outer part gets the fault's status,
			// content and headers and is flagged as an error.
			if (Soap.HasAnyFault(responseDocument))
			{
				IODataResponse faultResponse = ODataRequestController.ProcessSoapFault(responseDocument);

				batchRequestPart.ResponseData.StatusCode = faultResponse.StatusCode;
				batchRequestPart.ResponseData.ResponseContent = faultResponse.ResponseContent;
				batchRequestPart.ResponseData.Headers = faultResponse.GetResponseHeaders();
				batchRequestPart.ResponseData.ContainsError = true;

				return false;
			}

			XmlNode changesetResult = Soap.GetResultNodeFromResponse(responseDocument);
			foreach (IBatchRequestPart changesetRequestPart in batchRequestPart.Changesets)
			{
				// Results are matched by content_id, not by position; for example, an inner part
				// with content id 2 reads the changeset_part_result whose content_id child is 2.
				XmlNode changesetItem = changesetResult.SelectSingleNode(string.Format(System.Globalization.CultureInfo.InvariantCulture, "changeset_part_result[content_id='{0}']", changesetRequestPart.ContentId));

				// Status codes are parsed with the invariant culture, and inner statuses are
				// copied as they are rather than checked against the 2xx range, so this method
				// returns true whenever there was no fault.
				changesetRequestPart.ResponseData.StatusCode = int.Parse(XmlItem.GetItemProperty(changesetItem, "status_code"), System.Globalization.CultureInfo.InvariantCulture);
				changesetRequestPart.ResponseData.ResponseContent = XmlItem.GetItemProperty(changesetItem, "response_content");
				// Headers start from an empty collection and are filled from the result's header
				// elements.
				changesetRequestPart.ResponseData.Headers = new System.Collections.Specialized.NameValueCollection();

				foreach (XmlElement headerNode in changesetItem.SelectNodes("./headers/header"))
				{
					changesetRequestPart.ResponseData.Headers.Add(headerNode.GetAttribute("name"), headerNode.GetAttribute("value"));
				}
			}

			return true;
		}

		/// <summary>
		/// Returns true for success: a status in [200, 300) passes, and any other status sets
		/// ContainsError and returns false. For example, 204 returns true, while 404 or 302 marks
		/// an error and returns false.
		/// </summary>
		private static bool HasResponseError(IBatchResponseData responseData)
		{
			if (responseData.StatusCode < 200 || responseData.StatusCode >= 300)
			{
				responseData.ContainsError = true;
				return false;
			}

			return true;
		}

		/// <summary>
		/// RequestValidator reports a bad changeset part by throwing ArgumentException, which is
		/// turned here into a 400 JSON response stored on the part, and false is returned.
		/// </summary>
		private static bool ValidateBatchPartWithChangesets(IBatchRequestPart requestPart)
		{
			try
			{
				RequestValidator.ValidateBatchWithChangeset(requestPart);
			}
			catch (ArgumentException argumentException)
			{
				var badRequestResponse = new JSONResponse(argumentException, 400, false);

				requestPart.ResponseData.StatusCode = 400; // Bad Request
				requestPart.ResponseData.ResponseContent = badRequestResponse.ResponseContent;
				requestPart.ResponseData.Headers = badRequestResponse.Headers;
				requestPart.ResponseData.ContainsError = true;
				return false;
			}

			return true;
		}
	}
}
