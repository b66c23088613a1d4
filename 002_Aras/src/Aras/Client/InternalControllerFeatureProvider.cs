using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;

namespace Aras.Client
{
    /// <summary>
    /// Provider for controllers
    /// </summary>
    internal class InternalControllerFeatureProvider : ControllerFeatureProvider
    {
        /// <summary>
        /// A value determining if a TypeInfo represents a Controller or not.
        /// </summary>
        /// <param name="typeInfo">A TypeInfo representing a given type beign inspected.</param>
        /// <returns>Returns a value determining if a TypeInfo represents a Controller or not.</returns>
        protected override bool IsController(TypeInfo typeInfo)
        {
            // Any concrete type derived from ControllerBase counts, even internal or non-public
            // ones that the base check would reject.
            var isController = !typeInfo.IsAbstract && typeof(ControllerBase).IsAssignableFrom(typeInfo);
            return isController || base.IsController(typeInfo);
        }
    }
}
