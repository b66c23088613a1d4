/*
 * Collects the DELETE URI rules in order: path shape, the delete permission, then the
 * required-reference check; each rule runs even after a failure.
 */
namespace Aras.Server.ConfigurableWebServices
{
	internal class CwsQueryDeleteRequestValidator : CwsQueryHttpRequestValidator
	{
		internal CwsQueryDeleteRequestValidator()
		{
			ValidationRules.Add(new ODataPathRuleForHttpMethodDelete());
			ValidationRules.Add(new AllowedActionsRuleForHttpMethodDelete());
			ValidationRules.Add(new IsRequiredPropertyForHttpMethodDelete());
		}
	}
}
