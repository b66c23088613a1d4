/*
 * Named load context created with isCollectible false, so assemblies loaded into it cannot be
 * unloaded.
 */
using System.Runtime.Loader;

namespace Aras.Server.CustomizationsFramework.Autofac.CustomizationsResolver.AssemblyLoader;

internal class CustomizationLoadContext : AssemblyLoadContext
{
    public CustomizationLoadContext(string customizationName) : base(customizationName, false)
    {
    }
}
