/*
 * Validates a PUT request body, running only the PUT JSON body rule.
 */
namespace Aras.Server.ConfigurableWebServices
{
	internal class CwsRequestBodyPutRequestValidator : CwsQueryHttpRequestValidator
	{
		internal CwsRequestBodyPutRequestValidator()
		{
			ValidationRules.Add(new JsonBodyRuleForHttpMethodPut());
		}
	}
}
