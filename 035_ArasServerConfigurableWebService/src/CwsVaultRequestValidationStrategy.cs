/*
 * Validates vault requests on the HTTP method alone: anything but POST throws a
 * BadRequestException, and nothing else about the request is checked.
 */
using Aras.Server.ConfigurableWebServices.Exceptions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Microsoft.AspNetCore.Http;

namespace Aras.Server.ConfigurableWebServices
{
	internal class CwsVaultRequestValidationStrategy : ICwsRequestValidationStrategy
	{
		private readonly CwsVaultProcessingContext _processingContext;

		public CwsVaultRequestValidationStrategy(CwsVaultProcessingContext processingContext)
		{
			_processingContext = processingContext;
		}

		public void Validate()
		{
			ValidateHttpMethod();
		}

		private void ValidateHttpMethod()
		{
			// HttpMethods.IsPost compares without regard to case, so "post" also passes.
			if (!HttpMethods.IsPost(_processingContext.Request.HttpMethod))
			{
				throw new BadRequestException("Vault request can be called only by POST method.");
			}
		}
	}
}
