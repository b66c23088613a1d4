/*
 * Validates a POST request body, running only the POST JSON body rule.
 */
namespace Aras.Server.ConfigurableWebServices
{
	internal class CwsRequestBodyPostRequestValidator : CwsQueryHttpRequestValidator
	{
		internal CwsRequestBodyPostRequestValidator()
		{
			ValidationRules.Add(new JsonBodyRuleForHttpMethodPost());
		}
	}
}
