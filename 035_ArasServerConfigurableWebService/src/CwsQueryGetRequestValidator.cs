/*
 * Collects the GET URI rules in order: path shape, getlist permission for entity sets, then
 * duplicate $orderby properties.
 */
namespace Aras.Server.ConfigurableWebServices
{
	internal class CwsQueryGetRequestValidator : CwsQueryHttpRequestValidator
	{
		internal CwsQueryGetRequestValidator()
		{
			ValidationRules.Add(new ODataPathRuleForHttpMethodGet());
			ValidationRules.Add(new AllowedActionsRuleForHttpMethodGet());
			ValidationRules.Add(new SystemQueryOptionsRuleForHttpMethodGet());
		}
	}
}
