/*
 * Validates a request that calls an OData action. A non-POST request throws a BadRequestException
 * at once; otherwise the body goes through the action body rules, and only an InvalidJsonBody
 * violation turns into an exception.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.ConfigurableWebServices.Exceptions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices
{
	internal class CwsActionRequestValidationStrategy : ICwsRequestValidationStrategy
	{
		private readonly CwsProcessingContext _processingContext;
		private readonly ILogger _logger;
		private readonly ICacheItemType _cacheItemType;
		private readonly ICacheProperties _cacheProperties;

		public CwsActionRequestValidationStrategy(CwsProcessingContext processingContext, ILogger logger,
			ICacheItemType cacheItemType, ICacheProperties cacheProperties)
		{
			_processingContext = processingContext;
			_logger = logger;
			_cacheItemType = cacheItemType;
			_cacheProperties = cacheProperties;
		}

		public void Validate()
		{
			// The method check comes first, so a non-POST request is rejected before any body rule
			// runs.
			ValidateActionRequest();
			var violations = ValidateActionRequestBody();

			// Only the first violation is inspected; CwsActionRequestBodyValidator has a single
			// rule, so at most one violation can come back.
			if (violations.Count != 0 && violations.First() == ValidationViolation.InvalidJsonBody)
			{
				throw new BadRequestException("Request could not be understood by the server due to error in request body.");
			}
		}

		private void ValidateActionRequest()
		{
			if (!HttpMethods.IsPost(_processingContext.Request.HttpMethod))
			{
				throw new BadRequestException("Methods can be called only by POST requests.");
			}
		}

		private IList<ValidationViolation> ValidateActionRequestBody()
		{
			// The ValidationContext is disposed once the rules have run; only the plain violation
			// list leaves the block.
			using (var context = new ValidationContext(
				_processingContext, _cacheItemType, _cacheProperties, _logger))
			{
				return new CwsActionRequestBodyValidator().ValidateRules(context);
			}
		}
	}
}
