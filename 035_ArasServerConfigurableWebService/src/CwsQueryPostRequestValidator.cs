/*
 * Collects the POST URI rules in order: path shape, allowed actions for POST, then the
 * unchangeable-property path check shared with PATCH and PUT.
 */
namespace Aras.Server.ConfigurableWebServices
{
	internal class CwsQueryPostRequestValidator : CwsQueryHttpRequestValidator
	{
		internal CwsQueryPostRequestValidator()
		{
			ValidationRules.Add(new ODataPathRuleForHttpMethodPost());
			ValidationRules.Add(new AllowedActionsRuleForHttpMethodPost());
			ValidationRules.Add(new PathRuleToCheckForUpdatingUnchangeableProperty());
		}
	}
}
