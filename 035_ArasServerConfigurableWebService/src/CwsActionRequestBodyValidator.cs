/*
 * Validates an unbound action request body, running only the JSON body rule for unbound actions.
 */
namespace Aras.Server.ConfigurableWebServices
{
	internal class CwsActionRequestBodyValidator : CwsQueryHttpRequestValidator
	{
		internal CwsActionRequestBodyValidator()
		{
			ValidationRules.Add(new JsonBodyRuleForUnboundActionRequest());
		}
	}
}
