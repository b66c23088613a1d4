/*
 * Collects the PUT URI rules in order: path shape, allowed actions for PUT, then the
 * unchangeable-property path check shared with PATCH and POST.
 */
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;

namespace Aras.Server.ConfigurableWebServices
{
	internal class CwsQueryPutRequestValidator : CwsQueryHttpRequestValidator
	{
		internal CwsQueryPutRequestValidator()
		{
			ValidationRules.Add(new ODataPathRuleForHttpMethodPut());
			ValidationRules.Add(new AllowedActionsRuleForHttpMethodPut());
			ValidationRules.Add(new PathRuleToCheckForUpdatingUnchangeableProperty());
		}
	}
}
