/*
 * Checks a $batch request before it is processed: the method must be POST, Content-Type must
 * contain multipart/mixed, and OData-Version, if sent, must be exactly 4.0. The checks run in that
 * order and the first failure throws a BadRequestException, so a client sees one problem at a
 * time.
 */
using Aras.Server.ConfigurableWebServices.Exceptions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Microsoft.AspNetCore.Http;

namespace Aras.Server.ConfigurableWebServices
{
	internal class CwsBatchRequestValidationStrategy : ICwsRequestValidationStrategy
	{
		private const string ODataVersionHeaderName = @"OData-Version";
		private const string ContentTypeHeaderName = @"Content-Type";
		private const string RequiredContentType = @"multipart/mixed";
		private const string RequiredODataVersion = @"4.0";

		private readonly CwsBatchProcessingContext _cwsBatchProcessingContext;

		internal CwsBatchRequestValidationStrategy(CwsBatchProcessingContext cwsBatchProcessingContext)
		{
			_cwsBatchProcessingContext = cwsBatchProcessingContext;
		}

		public void Validate()
		{
			ValidateHttpMethod();
			ValidateRequiredHeader();
			ValidateODataVersionHeader();
		}

		private void ValidateHttpMethod()
		{
			if (!HttpMethods.IsPost(_cwsBatchProcessingContext.Request.HttpMethod))
			{
				throw new BadRequestException("Request with $batch can be called only by POST http method.");
			}
		}

		private void ValidateRequiredHeader()
		{
			string contentType = _cwsBatchProcessingContext.Request.Headers[ContentTypeHeaderName];

			// Contains rather than equality lets parameters such as a boundary follow the media
			// type; the ordinal match is case-sensitive, so "Multipart/Mixed" fails.
			if (string.IsNullOrEmpty(contentType) || !contentType.Contains(RequiredContentType, System.StringComparison.Ordinal))
			{
				throw new BadRequestException(
					$"The batch request MUST contain a {ContentTypeHeaderName} header specifying a content type of “{RequiredContentType}”.");
			}
		}

		private void ValidateODataVersionHeader()
		{
			string odataVersion = _cwsBatchProcessingContext.Request.Headers[ODataVersionHeaderName];

			// A missing header passes; only a value other than the exact string 4.0, such as 4.01,
			// is rejected.
			if (odataVersion != null && !odataVersion.Equals(RequiredODataVersion, System.StringComparison.Ordinal))
			{
				throw new BadRequestException(
					$"Specified OData-Version '{odataVersion}' is unsupported. The service supports only OData {RequiredODataVersion}.");
			}
		}
	}
}
