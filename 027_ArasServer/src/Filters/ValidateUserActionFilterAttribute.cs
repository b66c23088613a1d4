/*
 * An action filter that validates the current user once per session and stores the result as XML
 * in the session. It skips this when the session already holds a result or when the request's
 * SOAPACTION is validateuser.
 */
namespace Aras.Server.Filters;

using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Xml;

internal sealed class ValidateUserActionFilterAttribute : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        if (context != null)
        {
            bool isValidateUserAction = IsValidateUserAction(context.HttpContext);
            var innovatorSession = context.HttpContext.RequestServices.GetService<IInnovatorSession>();

            // A stored result means validation already ran in this session. A validateuser request
            // is excluded so that this filter does not validate before the action that does it.
            if ((innovatorSession["aras_validateUserXmlResult_sessionKey"] == null)
                && !isValidateUserAction)
            {
                var permissionsService = context.HttpContext.RequestServices.GetService<IPermissions>();

                var document = BaseXml.CreateNewXMLDocument();
                XmlDocument user = BaseXml.CreateNewXMLDocument();

                // ValidateUser fills the user document, and its outer XML is what is stored in the
                // session, so later requests skip this step.
                permissionsService.ValidateUser(document, user);
                innovatorSession["aras_validateUserXmlResult_sessionKey"] = user.OuterXml;
            }
        }
    }

    private static bool IsValidateUserAction(HttpContext httpContext)
    {
        // The comparison ignores case. A missing header gives null, which does not match, so such
        // a request does not count as validateuser.
        return string.Equals((string)httpContext.Request.Headers["SOAPACTION"], "validateuser", StringComparison.OrdinalIgnoreCase);
    }
}
