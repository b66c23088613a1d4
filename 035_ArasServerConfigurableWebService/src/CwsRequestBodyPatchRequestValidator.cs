/*
 * Validates a PATCH request body, running only the PATCH JSON body rule.
 */
namespace Aras.Server.ConfigurableWebServices
{
	internal class CwsRequestBodyPatchRequestValidator : CwsQueryHttpRequestValidator
	{
		internal CwsRequestBodyPatchRequestValidator()
		{
			ValidationRules.Add(new JsonBodyRuleForHttpMethodPatch());
		}
	}
}
