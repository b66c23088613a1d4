/*
 * Widens controller discovery: any non-abstract type deriving from ControllerBase counts,
 * including internal ones the default provider rejects; other types fall back to the default
 * rules.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;

namespace Aras.Server
{
    internal class InternalControllerFeatureProvider : ControllerFeatureProvider
    {
        protected override bool IsController(TypeInfo typeInfo)
        {
            var isController =
                !typeInfo.IsAbstract
                && typeof(Microsoft.AspNetCore.Mvc.ControllerBase).IsAssignableFrom(typeInfo);

            return isController || base.IsController(typeInfo);
        }
    }
}
