/*
 * Front validator whose strategy must be set through SetValidationStrategy before Validate is
 * called. The strategy is chosen by the concrete processing context type and kept in a field, so
 * each later SetValidationStrategy call replaces it for the next Validate.
 */
using System;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.Core;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices
{
	internal class CwsRequestValidator : ICwsRequestValidator
	{
		private readonly ILogger _logger;
		private readonly ICacheItemType _cacheItemType;
		private readonly ICacheProperties _cacheProperties;
		private ICwsRequestValidationStrategy _cwsRequestValidationStrategy;

		public CwsRequestValidator(ILogger<CwsRequestValidator> logger,
			ICacheItemType cacheItemType, ICacheProperties cacheProperties)
		{
			_logger = logger;
			_cacheItemType = cacheItemType;
			_cacheProperties = cacheProperties;
		}

		public void Validate()
		{
			_cwsRequestValidationStrategy.Validate();
		}

		public void SetValidationStrategy(CwsProcessingContextBase processingContext)
		{
			// Arm order matters: the action-path test must come before the plain
			// CwsProcessingContext arm, which would otherwise take action requests too. Vault and
			// batch contexts get method and header checks only, and any other context type throws
			// InvalidOperationException.
			_cwsRequestValidationStrategy = processingContext switch
			{
				CwsProcessingContext context when context.ODataUri.Path.IsActionRequest() =>
					new CwsActionRequestValidationStrategy(context, _logger, _cacheItemType, _cacheProperties),

				CwsProcessingContext context =>
					new CwsGeneralRequestValidationStrategy(context, _logger, _cacheItemType, _cacheProperties),

				CwsVaultProcessingContext context =>
					new CwsVaultRequestValidationStrategy(context),

				CwsBatchProcessingContext context =>
					new CwsBatchRequestValidationStrategy(context),

				_ => throw new InvalidOperationException("Can not define validation strategy for the context.")
			};
		}
	}
}
