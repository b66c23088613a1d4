/*
 * Validates ordinary OData requests with rule sets chosen by HTTP method. URI rules run first for
 * GET, DELETE, POST, PATCH and PUT; body rules for POST, PATCH and PUT run only if the URI passes.
 * The first violation in whichever list ends up non-empty becomes an exception:
 * MethodIsNotAllowedException carrying the HTTP methods the item type permits, or a
 * BadRequestException with a message for each kind. Any other HTTP method gets MethodIsNotAllowed
 * from the URI step.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.ConfigurableWebServices.Exceptions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.OData.Edm;

namespace Aras.Server.ConfigurableWebServices
{
	internal class CwsGeneralRequestValidationStrategy : ICwsRequestValidationStrategy
	{
		private readonly CwsProcessingContext _processingContext;
		private readonly ILogger _logger;
		private readonly ICacheItemType _cacheItemType;
		private readonly ICacheProperties _cacheProperties;

		public CwsGeneralRequestValidationStrategy(CwsProcessingContext processingContext,
			ILogger logger, ICacheItemType cacheItemType, ICacheProperties cacheProperties)
		{
			_processingContext = processingContext;
			_logger = logger;
			_cacheItemType = cacheItemType;
			_cacheProperties = cacheProperties;
		}

		public void Validate()
		{
			IList<ValidationViolation> violations = ValidateRequestUri();

			// Body rules run only when the URI is clean, so URI errors take precedence and a body
			// is never checked against an invalid path.
			if (violations.Count == 0)
			{
				violations = ValidateRequestBody();
			}

			if (violations.Count != 0)
			{
				// Only the first violation decides the exception, so the order of rules in each
				// validator sets priority; for example, a bad path shape wins over a disallowed
				// action.
				switch (violations.First())
				{
					case ValidationViolation.MethodIsNotAllowed:
					{
						var description = "The method specified in the request is not allowed for the resource.";
						// The allowed methods are worked out again from the path and schema, so
						// the exception can list what the client may use instead.
						var allowedMethods = GetHttpMethodsByActions(_processingContext.ODataUri.Path,
							ItemTypeAllowedActionsProvider.GetAllowedActionsList(_processingContext.ODataUri.Path,
								_processingContext.SchemaDefinition));

						throw new MethodIsNotAllowedException(description, allowedMethods);
					}

					case ValidationViolation.BadRequest:
						throw new BadRequestException("Request could not be understood by the server due to error in query string.");

					case ValidationViolation.InvalidJsonBody:
					case ValidationViolation.ForbiddenPropertyInJsonBody:
					case ValidationViolation.ActionIsNotAllowedInJsonBody:
					case ValidationViolation.MissingRequiredProperty:
						throw new BadRequestException("Request could not be understood by the server due to error in request body.");

					case ValidationViolation.AttemptingToDeleteRequiredProperty:
						throw new BadRequestException("Property is required and can't be deleted.");

					case ValidationViolation.AttemptingToUpdateSystemUnchangeableProperty:
						throw new BadRequestException("System property cannot be changed.");

					case ValidationViolation.MissingSystemProperty:
						throw new BadRequestException("System property can not be null or empty.");

					case ValidationViolation.OrderByClauseContainsDuplicates:
						throw new BadRequestException("A property has been specified more than once in the order by list. Properties in the order by list must be unique.");
				}
			}
		}

		/// <summary>
		/// Returns the URI rule violations for the request's method; a null method or one not
		/// listed, such as HEAD or OPTIONS, gets a single MethodIsNotAllowed.
		/// </summary>
		internal IList<ValidationViolation> ValidateRequestUri()
		{
			using (var context = new ValidationContext(
				_processingContext, _cacheItemType, _cacheProperties, _logger))
			{
				var httpMethod = _processingContext.Request.HttpMethod;

				if (httpMethod != null)
				{
					if (HttpMethods.IsGet(httpMethod))
					{
						return new CwsQueryGetRequestValidator().ValidateRules(context);
					}

					if (HttpMethods.IsDelete(httpMethod))
					{
						return new CwsQueryDeleteRequestValidator().ValidateRules(context);
					}

					if (HttpMethods.IsPost(httpMethod))
					{
						return new CwsQueryPostRequestValidator().ValidateRules(context);
					}

					if (HttpMethods.IsPatch(httpMethod))
					{
						return new CwsQueryPatchRequestValidator().ValidateRules(context);
					}

					if (HttpMethods.IsPut(httpMethod))
					{
						return new CwsQueryPutRequestValidator().ValidateRules(context);
					}
				}

				return new List<ValidationViolation> { ValidationViolation.MethodIsNotAllowed };
			}
		}

		/// <summary>
		/// GET and DELETE have no body rules, so they and unknown methods get an empty list, which
		/// means no violation.
		/// </summary>
		private IList<ValidationViolation> ValidateRequestBody()
		{
			using (var context = new ValidationContext(
				_processingContext, _cacheItemType, _cacheProperties, _logger))
			{
				var httpMethod = _processingContext.Request.HttpMethod;

				if (httpMethod != null)
				{
					if (HttpMethods.IsPost(httpMethod))
					{
						return new CwsRequestBodyPostRequestValidator().ValidateRules(context);
					}

					if (HttpMethods.IsPatch(httpMethod))
					{
						return new CwsRequestBodyPatchRequestValidator().ValidateRules(context);
					}

					if (HttpMethods.IsPut(httpMethod))
					{
						return new CwsRequestBodyPutRequestValidator().ValidateRules(context);
					}
				}

				return new List<ValidationViolation>();
			}
		}

		/// <summary>
		/// Maps each allowed action name to the HTTP methods that carry it out; get and getlist
		/// both map to GET, and edit covers PATCH and PUT.
		/// </summary>
		private static readonly Dictionary<string, string[]> ActionsMap = new Dictionary<string, string[]>
		{
			{ "add", new[] { HttpMethods.Post } },
			{ "delete", new[] { HttpMethods.Delete } },
			{ "edit", new[] { HttpMethods.Patch, HttpMethods.Put } },
			{ "get", new[] { HttpMethods.Get } },
			{ "getlist", new[] { HttpMethods.Get } }
		};

		/// <summary>
		/// Turns the allowed actions into distinct HTTP methods in map order, ignoring unknown
		/// action names. Example: actions get and edit give PATCH, PUT, GET; on a collection path
		/// without getlist, GET is removed, leaving PATCH, PUT.
		/// </summary>
		private static IList<string> GetHttpMethodsByActions(Microsoft.OData.UriParser.ODataPath odataPath,
			IList<string> allowedActions)
		{
			// Null or empty actions give an empty method list.
			if (allowedActions != null && allowedActions.Any())
			{
				IList<string> allowedMethods = ActionsMap
					.Where(x => allowedActions.Any(y => y == x.Key))
					.SelectMany(x => x.Value)
					.Distinct()
					.ToList();

				// GET on a collection needs getlist, and get alone does not allow it, so GET is
				// dropped when the last segment's type is a collection.
				if (!allowedActions.Contains("getlist") && odataPath.LastSegment.EdmType is EdmCollectionType)
				{
					allowedMethods.Remove(HttpMethods.Get);
				}

				return allowedMethods;
			}

			return new List<string>();
		}
	}
}
