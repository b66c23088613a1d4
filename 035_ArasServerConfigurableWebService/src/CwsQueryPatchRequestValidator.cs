/*
 * Collects the PATCH URI rules in order: path shape, allowed actions for PATCH, then the
 * unchangeable-property path check.
 */
namespace Aras.Server.ConfigurableWebServices
{
	internal class CwsQueryPatchRequestValidator : CwsQueryHttpRequestValidator
	{
		internal CwsQueryPatchRequestValidator()
		{
			ValidationRules.Add(new ODataPathRuleForHttpMethodPatch());
			ValidationRules.Add(new AllowedActionsRuleForHttpMethodPatch());
			ValidationRules.Add(new PathRuleToCheckForUpdatingUnchangeableProperty());
		}
	}
}
